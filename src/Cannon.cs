/*
 * Cannon element that sweeps back and forth while cannonRotating is set, and fires a firework on
 * touch or on the firework key. Only this class writes the state, and it moves only from Idle to
 * Active, so a second press spawns nothing. The spawned firework takes the cannon's position,
 * facing angle, explosion timer and screen-reversal flag, and firing stops the sweep. At start and
 * on scene load, the sprite, its child sprite and the particle material are mirrored on even level
 * indexes.
 */
using UnityEngine;

public class Cannon : GameElement
{
    public enum CannonStates
    {
        Idle,
        Active
    }

    public enum CannonRotateType
    {
        Linear,
        Sine
    }

    public Firework fireworkPrefab;
    public bool cannonRotating;
    public CannonRotateType rotateType;
    /// <summary>
    /// Passed to each spawned firework as its explosion timer.
    /// </summary>
    public float timeToExplode = 5f;
    public float startDegrees = -45f;
    public float endDegrees = 45f;
    public float timeToRotate = 5f;
    public bool reverseScreen;

    private CannonStates m_cannonState = CannonStates.Idle;
    private Firework m_activeFirework;
    private float m_rotationProgress = 0f;
    private float m_rotationAccumulatedTime = 0f;
    private float m_rotationSign = 1f;    

    protected override void CustomElementStart()
    {
        UpdateSprite();
    }

    protected override void CustomElementSceneLoaded()
    {
        UpdateSprite();
    }

    private void SpawnFirework()
    {
        cannonRotating = false;
        m_activeFirework = gameController.InstantiateNewGameElement(fireworkPrefab).gameObject.GetComponent<Firework>();
        if(m_activeFirework != null)
        {
            m_activeFirework.initialPosition = transform.position;
            m_activeFirework.transform.position = transform.position;
            // The direction is the cannon's up axis after its z rotation: 0° gives (0, 1),
            // straight up, and 90° gives (-1, 0), to the left.
            m_activeFirework.directionVector = new Vector3(-Mathf.Sin(transform.localRotation.eulerAngles.z * Mathf.Deg2Rad), Mathf.Cos(transform.localRotation.eulerAngles.z * Mathf.Deg2Rad), 0f);
            m_activeFirework.initialRotation = transform.localRotation.eulerAngles.z;
            m_activeFirework.reverseScreen = reverseScreen;
            m_activeFirework.timeToExplode = timeToExplode;
            m_activeFirework.elementState = GameElementStates.Active;
        }
    }

    private void UpdateInput()
    {
        if(inputController.isScreenTouched || inputController.IsFireworkKeyPressed())
        {
            if(m_cannonState == CannonStates.Idle)
            {
                SpawnFirework();
                m_cannonState = CannonStates.Active;
            }
        }
    }

    private void UpdateCannonRotation()
    {
        if(cannonRotating)
        {
            // Time runs forward or backward with the sign, so progress ping-pongs between 0 and 1
            // instead of wrapping.
            m_rotationAccumulatedTime += m_rotationSign * Time.deltaTime;
            if (rotateType == CannonRotateType.Linear)
            {                
                m_rotationProgress = m_rotationAccumulatedTime / timeToRotate;
            } else
            {
                // CannonRotateType.Sine
                m_rotationProgress = (Mathf.Sin(m_rotationAccumulatedTime / timeToRotate * Mathf.PI / 2f) + 1f) / 2f;   
            }
            // Linear: with timeToRotate 5, progress reaches 1 after 5 s (the endDegrees angle),
            // then falls back to 0 over the next 5 s. Sine starts at progress 0.5, midway between
            // the angles (0° with the defaults), and turns around at times +timeToRotate and
            // -timeToRotate.
            if (m_rotationProgress >= 1.0f)
            {
                m_rotationSign = -1f;
            }
            if (m_rotationProgress <= 0.0f)
            {
                m_rotationSign = 1f;
            }
            // Mathf.Lerp clamps progress, so a frame that overshoots 1 or 0 still holds the end
            // angle.
            transform.rotation = Quaternion.AngleAxis(Mathf.Lerp(startDegrees, endDegrees, m_rotationProgress), Vector3.forward);
        }
    }

    private void UpdateSprite()
    {
        // These defaults apply when no child has that component; otherwise the loop keeps the last
        // matching child.
        int SpriteIndex = 0;
        int ParticleIndex = 1;

        for (int i = 0; i < transform.childCount; i++)
        {
            GameObject element = transform.GetChild(i).gameObject;
            SpriteRenderer sprite = element.GetComponent<SpriteRenderer>();
            if (sprite != null) {
                SpriteIndex = i;
            }
            ParticleSystem particle = element.GetComponent<ParticleSystem>();
            if (particle != null)
            {
                ParticleIndex = i;
            }
        }

        GameObject spriteElement = transform.GetChild(SpriteIndex).gameObject;
        GameObject particleElement = transform.GetChild(ParticleIndex).gameObject;

        SpriteRenderer softSprite = spriteElement.GetComponent<SpriteRenderer>();
        ParticleSystemRenderer spriteParticle = particleElement.GetComponent<ParticleSystemRenderer>();

        if (spriteRenderer != null && softSprite != null && gameController != null)
        {
            // Even level indexes mirror the cannon, so level 2 flips and level 3 does not; the
            // particle material gets _FlipX 1 or 0 to match.
            if ((gameController.GetLevelIndex() % 2) == 0)
            {
                // FlipX always
                spriteRenderer.flipX = true;
                softSprite.flipX = true;
            }
            else
            {
                spriteRenderer.flipX = false;
                softSprite.flipX = false;
            }

            if(spriteParticle != null)
            {
                spriteParticle.material.SetInt("_FlipX", (gameController.GetLevelIndex() % 2) == 0 ? 1 : 0);
            }
        }
    }

    protected override void CustomElementUpdate()
    {
        // Input runs before rotation. On the frame a firework spawns, the sweep is already
        // stopped, so the firework uses the angle from the previous frame.
        UpdateInput();
        UpdateCannonRotation();
    }
}
