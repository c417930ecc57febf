/*
 * Moves a launched firework along a fixed line and either explodes it or removes it once its timer
 * runs out. Each frame the Normal state turns input into a signed speed, checks what the rocket
 * touches and advances the explode timer. The Exploded state runs the particle burst until it
 * stops and then calls Die. Both states then snap the rocket onto its line and set its color,
 * scale and rotation. The static chargedPercentage and explosionPercentage expose timer and burst
 * progress to other code.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
[RequireComponent(typeof(TrailRenderer))]
public class Firework : GameElement {
    public Vector3 directionVector;
    public float initialRotation;
    public Material[] explosionMaterials;
    public static float explosionPercentage = 0;
    public float timeToExplode = 5f;
    public Color chargedColor = Color.white;
    public Color immunityColor = Color.white;
    public Color slowColor = Color.white;
    public float changeColorPace = 5f;
    public bool reverseScreen;

    /// <summary>
    /// Signed speed along directionVector: positive moves up, or down when reverseScreen is set.
    /// </summary>
    private float m_speed = 0f;

    private float m_launchSpeed = 10f;

    private float m_speedIncreaseMultiplier = 5f;

    private float m_speeedDecreaseMultiplier = 10f;

    private float m_speedTouchingCannon = 0.1f;

    private float m_maxSpeed = 5f;

    private float m_minSpeed = -15f;

    private float m_accumulatedExplodeTime = 0f;

    private float m_accumulatedColorChangeTime = -Mathf.PI / 2f;

    private float m_accumulatedTimeToScale = 0f;

    public const float MIN_PARTICLES_DURATION = 0.5f;

    public const float MAX_PARTICLES_DURATION = 1f;

    public const float FIREWORK_MAX_SCALE_SPEED = 20f;

    public const float FIREWORK_SCALE_CONSTANT = 0.01f;

    public const float FIREWORK_MAX_DECREASE_MULTIPLIER = 20f;

    public const float FIREWORK_MIN_DECREASE_MULTIPLIER = 10f;

    private FireworkStates m_fireworkState = FireworkStates.Normal;

    private ParticleSystem m_explosionParticles;

    private TrailRenderer m_trailRenderer;

    public enum FireworkStates {
        Normal,
        Exploded
    }

    private bool m_contactWithSun = false;

    private bool m_contactWithSolid = false;

    public Vector3 initialPosition = Vector3.zero;

    /// <summary>
    /// The launch speed of 10 is above m_maxSpeed, so the first UpdateSpeed call clamps it to at
    /// most 5.
    /// </summary>
    public void SetLaunchSpeed() {
        m_speed = m_launchSpeed;
        rigidbody2D.velocity = directionVector * m_speed;
    }

    public bool InContactWithSun() {
        return m_contactWithSun;
    }

    public bool Expolded() {
        return m_fireworkState == FireworkStates.Exploded;
    }

    protected override void CustomElementStart() {
        SetLaunchSpeed();
    }

    protected override void CustomElementSceneLoaded() {
        m_explosionParticles = GetComponent<ParticleSystem>();
        m_trailRenderer = GetComponent<TrailRenderer>();
        if(SFXController.GetInstance() != null && gameController != null) {
            SFXController.GetInstance().PlayLaunch(GetFireworkVolume() / 2f);
        }
    }

    public override void Die() {
        base.Die();
        if(GetComponent<TrailRenderer>() != null) {
            GetComponent<TrailRenderer>().enabled = false;
        }
    }

    /// <summary>
    /// Fraction of the explode timer elapsed, from 0 to 1; Explode resets it to 0.
    /// </summary>
    public static float chargedPercentage;

    /// <summary>
    /// Score as a share of levelCount - 1, capped at 1. For example, score 3 with 7 levels gives
    /// 0.5.
    /// </summary>
    public float GetFireworkVolume() {
        float volume = (float) gameController.GetScore() / (gameController.levelCount - 1);
        volume = Mathf.Min(volume, 1);

        return volume;
    }

    /// <summary>
    /// Rebuilds the signed speed from the rigidbody velocity. m_contactWithSolid still holds last
    /// frame's value here, because UpdateColliders runs after this. For example, speed 2 with no
    /// input, multiplier 10 and deltaTime 0.1 gives 1.
    /// </summary>
    private void UpdateSpeed() {
        m_speed = rigidbody2D.velocity.magnitude;
        m_speed *= Mathf.Sign(rigidbody2D.velocity.y);
        if(reverseScreen) {
            m_speed = -m_speed;
        }
        if(inputController.isScreenTouched || inputController.IsFireworkKeyPressed()) {
            if(!m_contactWithSolid) {
                m_speed += m_speedIncreaseMultiplier * Time.deltaTime;
            }
        } else {
            m_speed -= m_speeedDecreaseMultiplier * Time.deltaTime;
        }

        m_speed = Mathf.Min(m_speed, m_maxSpeed);
        m_speed = Mathf.Max(m_speed, m_minSpeed);

        if(m_teleportState != TeleportStates.Idle) {
            m_speed = 0f;
        }
    }

    /// <summary>
    /// Projects the rocket back onto the line through initialPosition along directionVector, so
    /// sideways physics pushes are undone. For example, start (0,0), direction (0,1) and position
    /// (0.3,-2) give a distance of about 2.02, negated because it is below the start, so the rocket
    /// lands at (0,-2.02).
    /// </summary>
    private void UpdatePosition() {
        Vector3 midPosition = transform.position;
        float distance = (midPosition - initialPosition).magnitude;
        // The signed distance lets the rocket sink below its start; with reverseScreen it
        // rises above its start the same way.
        if(reverseScreen ? midPosition.y > initialPosition.y : midPosition.y < initialPosition.y) {
            distance = -distance;
        }

        transform.position = directionVector * distance + initialPosition;
        rigidbody2D.velocity = directionVector * m_speed;
    }

    /// <summary>
    /// Examines at most ten contacts; unused array slots stay null. The sun flag is collected in a
    /// local and stored at the end. A fake sun or moon is acted on every frame the contact lasts,
    /// with sound only while that element is Active.
    /// </summary>
    private void UpdateColliders() {
        bool contactWithSun = false;

        const int MAX_CONTACTS = 10;
        Collider2D[] contacts = new Collider2D[MAX_CONTACTS];
        collider2D.GetContacts(contacts);

        m_contactWithSolid = false;
        for(int i = 0; i < contacts.Length; i++) {
            if(contacts[i] != null) {
                Sun sun = contacts[i].gameObject.GetComponent<Sun>();
                if(sun != null) {
                    contactWithSun = true;
                }

                FakeSun fakeSun = contacts[i].gameObject.GetComponent<FakeSun>();
                if(fakeSun != null) {
                    //# Sound
                    if(fakeSun.elementState == GameElementStates.Active
                        && SFXController.GetInstance() != null) {
                        SFXController.GetInstance().PlayFake(GetFireworkVolume());
                    }
                    fakeSun.CreateSun();
                }

                Cannon cannon = contacts[i].gameObject.GetComponent<Cannon>();
                if(cannon != null) {
                }

                Moon moon = contacts[i].gameObject.GetComponent<Moon>();
                if(moon != null) {
                    //# Sound
                    if(moon.elementState == GameElementStates.Active
                        && SFXController.GetInstance() != null) {
                        SFXController.GetInstance().PlayFake(GetFireworkVolume());
                    }
                    moon.Iteration();
                }

                // Any non-trigger collider counts as solid and blocks acceleration in UpdateSpeed.
                if(!contacts[i].isTrigger) {
                    m_contactWithSolid = true;
                }
            }
        }

        m_contactWithSun = contactWithSun;
    }

    /// <summary>
    /// The particle duration uses the volume from before IncrementScore, but the sound calls
    /// GetFireworkVolume again afterwards and so hears the new score. For example, volume 0.5 gives
    /// a 0.75 s burst.
    /// </summary>
    private void Explode() {
        m_accumulatedTimeToScale = 0f;
        float volume = GetFireworkVolume();

        var mainModule = m_explosionParticles.main;
        mainModule.duration = Mathf.Lerp(MIN_PARTICLES_DURATION, MAX_PARTICLES_DURATION, volume);

        gameController.IncrementScore();

        //# Particles Animation
        m_explosionParticles.Play();
        chargedPercentage = 0f;
        if(SFXController.GetInstance() != null) {
            SFXController.GetInstance().PlayExplode(Mathf.Lerp(0.25f, 0.85f, GetFireworkVolume()));
        }
    }

    /// <summary>
    /// Only a sun contact at the moment the timer expires leads to an explosion; otherwise the
    /// firework dies.
    /// </summary>
    private void UpdateExplosion() {
        m_accumulatedExplodeTime += Time.deltaTime;
        if(m_accumulatedExplodeTime >= timeToExplode) {
            if(m_contactWithSun) {
                // Pinning the timer keeps chargedPercentage at 1 and the scale at half during the
                // explosion.
                m_accumulatedExplodeTime = timeToExplode;
                m_fireworkState = FireworkStates.Exploded;
                Explode();
            } else {
                Die();
            }
            m_speed = 0f;
        }
    }

    /// <summary>
    /// Immunity takes priority over Slow. Once exploded, alpha fades from 1 to 0 as the particles
    /// play through their duration.
    /// </summary>
    private void UpdateColor() {
        Color color = spriteRenderer.color;
        if(gameController.ActiveBonus(GameController.GameBonuses.Immunity)) {
            color = immunityColor;
        } else {
            if(gameController.ActiveBonus(GameController.GameBonuses.Slow)) {
                color = slowColor;
            } else {
                color = chargedColor;
            }
        }
        if(m_fireworkState == FireworkStates.Exploded) {
            color.a = 1 - m_explosionParticles.time / m_explosionParticles.main.duration;
        }
        spriteRenderer.color = color;
        m_trailRenderer.startColor = color;
        m_trailRenderer.endColor = color;
    }

    /// <summary>
    /// Shrinks linearly to half the initial scale as the timer fills. For example, 2.5 of 5 s gives
    /// 0.25, so the scale is 0.75. Scale is left alone while teleporting.
    /// </summary>
    private void UpdateScale() {
        if(m_teleportState == TeleportStates.Idle) {
            float percentage = m_accumulatedExplodeTime / timeToExplode;
            percentage = Mathf.Lerp(0f, 0.5f, percentage);
            transform.localScale = m_initialScale * (1 - percentage);
        }
    }

    /// <summary>
    /// Maps the speed, clamped to [-1,1], to an angle added to initialRotation: 1 gives 0°, 0 gives
    /// -90° and -1 gives -180°.
    /// </summary>
    private void UpdateRotation() {
        float individualSpeed = m_speed;
        float speedMax = 1f;
        if(individualSpeed > speedMax) {
            individualSpeed = speedMax;
        }
        float speedMin = -1f;
        if(individualSpeed <= speedMin) {
            individualSpeed = speedMin;
        }
        float correctedSpeed = individualSpeed * Mathf.PI / 2f - Mathf.PI / 2f;
        float degreeAngle = Mathf.Rad2Deg * correctedSpeed;
        transform.rotation = Quaternion.Euler(0f, 0f, initialRotation + degreeAngle);
    }

    /// <summary>
    /// Colliders are checked before the explosion so the sun contact used is this frame's.
    /// </summary>
    private void NormalUpdate() {
        UpdateSpeed();
        UpdateColliders();
        UpdateExplosion();

        chargedPercentage = m_accumulatedExplodeTime / timeToExplode;
    }

    /// <summary>
    /// Picks a random material from explosionMaterials on every frame of the burst.
    /// </summary>
    private void UpdateParticles() {
        ParticleSystem.Particle[] particles = new ParticleSystem.Particle[m_explosionParticles.particleCount];
        m_explosionParticles.GetParticles(particles);

        GetComponent<ParticleSystemRenderer>().material = explosionMaterials[Random.Range(0, explosionMaterials.Length)];

        for(int i = 0; i < particles.Length; i++) {
        }
    }

    private void UpdateExplosionPostProcessing() {
        explosionPercentage = m_explosionParticles.time / m_explosionParticles.main.duration;
    }

    private void ExplosionUpdate() {
        UpdateParticles();
        if(m_explosionParticles.isStopped) {
            Die();
        }
        UpdateExplosionPostProcessing();
    }

    /// <summary>
    /// Uses score minus one. For example, score 4 with 7 levels gives 0.5, so the multiplier is 15
    /// and the minimum speed is -15. A negative share is clamped by Mathf.Lerp to 10.
    /// </summary>
    private void UpdateDecreaseSpeeds() {
        if(gameController != null) {
            float score = gameController.GetScore();
            score--;
            float percentage = score / (gameController.levelCount - 1);
            percentage = Mathf.Min(percentage, 1f);
            m_speeedDecreaseMultiplier = Mathf.Lerp(FIREWORK_MIN_DECREASE_MULTIPLIER, FIREWORK_MAX_DECREASE_MULTIPLIER, percentage);
            m_minSpeed = -m_speeedDecreaseMultiplier;
        }
    }

    /// <summary>
    /// Runs after either state update on every frame; position is held only while not teleporting.
    /// </summary>
    private void GeneralUpdate() {
        UpdateDecreaseSpeeds();
        if(m_teleportState == TeleportStates.Idle) {
            UpdatePosition();
        }
        UpdateColor();
        UpdateScale();
        UpdateRotation();
    }

    protected override void CustomElementUpdate() {
        switch(m_fireworkState) {
            case FireworkStates.Normal:
            NormalUpdate();
            break;
            case FireworkStates.Exploded:
            ExplosionUpdate();
            break;
        }
        GeneralUpdate();
    }
}
