/*
 * Base behaviour for a level object that scales in, stays active and scales out when it dies, with
 * optional back-and-forth movement, an elliptical orbit, teleporting through portals, a pulsing
 * bonus scale and a particle copy of its sprite. Update drives it only while the game controller
 * reports play. The movement, collision, teleport and bonus steps run only after
 * OnElementSceneLoaded has set the loaded flag, while the element is Active, and when a firework
 * is in the game or the object carries a Cannon or FirstTutorialText. Subclasses plug in through
 * the Custom hooks and ApplyBonus, and every scale change is derived from the scale captured in
 * Start.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(Collider2D))]
public class GameElement : MonoBehaviour
 {
     /// <summary>
     /// Appearing grows the scale from near zero, Active runs the per-frame updates, Dying shrinks
     /// the scale, and Dead leaves it at zero scale.
     /// </summary>
     public enum GameElementStates
     {
         Appearing,
         Active,
         Dying,
         Dead
     }

     /// <summary>
     /// Teleport phases stepped by TeleportUpdate: the element shrinks at the entry portal, jumps
     /// to the exit, regrows there, then returns to Idle.
     /// </summary>
     public enum TeleportStates
     {
         Idle,
         Disappearing,
         ActualTeleport,
         Appearing
     }

     /// <summary>
     /// Linear moves at constant speed between the end points, while Sine eases in and out near
     /// them.
     /// </summary>
     public enum ElementMovementType
     {
         Linear,
         Sine
     }

     /// <summary>
     /// Size of the contact buffer in UpdateCollisions; contacts beyond this count in one frame are
     /// not seen.
     /// </summary>
     public const int MAX_ELEMENT_CONTACTS = 10;
     public float timeToAppear = 0.5f;
     public float timeToDisappear = 0.5f;
     public float timeToTeleport = 0.1f;

     public Camera gameCamera;

     public InputController inputController;
     public GameController gameController;
     public Rigidbody2D rigidbody2D;
     public SpriteRenderer spriteRenderer;
     public Collider2D collider2D;

     public GameElementStates elementState;

     public bool isDamage;
     public bool isBonus;

     /// <summary>
     /// Static, so one value is shared by all elements; while it is false, only Cannon and
     /// FirstTutorialText objects run their per-frame updates.
     /// </summary>
     public static bool gotFireworkInGame = false;

    public bool teleportable;

    public bool moving;

    public Vector3 startPosition = Vector3.zero;
    public Vector3 endPosition = Vector3.zero;
    public float timeToMove = 5.0f;

    /// <summary>
    /// Update clears this for moving or rotating elements; while it is false, MovementUpdate snaps
    /// back to m_initialPosition first, so the orbit offset does not pile up frame after frame.
    /// </summary>
    public bool canModifyPosition = true;

    public ElementMovementType m_movementType;
    /// <summary>
    /// Movement clock kept within plus or minus timeToMove/2; it rises or falls with directionSign
    /// and reverses at each bound.
    /// </summary>
    public float accumulatedMovementTime;
    public float directionSign = 1.0f;

    public bool rotating;
    public float rotationRadiusX = 5.0f;
    public float rotationRadiusY = 5.0f;
    public float rotationTime = 5.0f;
    public bool clockwiseRotation;
    /// <summary>
    /// Orbit clock, wrapped to stay within one rotationTime either side of zero; its sign follows
    /// clockwiseRotation.
    /// </summary>
    public float accumulatedRotationTime;

    /// <summary>
    /// Upper end of the bonus scale pulse; bonusScaleRate is the pulse's rate in radians per
    /// second.
    /// </summary>
    public float bonusScaleMultiplier = 1.25f;
    public float bonusScaleRate = 10;

    protected TeleportStates m_teleportState;
    /// <summary>
    /// Captured in Start, before any shrinking; every appear, die, teleport and bonus scale is a
    /// fraction or multiple of it.
    /// </summary>
    protected Vector3 m_initialScale = new Vector3(0, 0, 0);

     [SerializeField]
     private GameObject particleSystemPrefab;

    /// <summary>
    /// When false, no particle object is made, and UpdateParticleSystem then does nothing.
    /// </summary>
    [SerializeField]
    private bool gotParticleSystem = true;

    private GameObject m_particleSystem;

    private float m_appearAccumulatedTime;
    private float m_disappearAccumulatedTime;

    private bool m_elementSceneLoaded;

    /// <summary>
    /// Anchor position recorded after scene load, to which MovementUpdate resets pinned elements.
    /// </summary>
    private Vector3 m_initialPosition = Vector3.zero;

    private Vector3 m_direction = Vector3.one;
    /// <summary>
    /// Midpoint, unit direction and length of the start-to-end path, set by MovementInit only for
    /// moving elements.
    /// </summary>
    private Vector3 m_midPoint = Vector3.zero;
    private float m_directionLength = 1.0f;

    /// <summary>
    /// TeleportTo sets both and TeleportUpdate clears them; while either is set, no new teleport
    /// can start.
    /// </summary>
    private GameElement m_teleportPortal;
    private GameElement m_teleportTarget;
    private float m_teleportAccumulatedTime;

    private float m_activeAccumulatedTime;

    /// <summary>
    /// Order matters here. Positions are first shifted into camera space, then the path is set up,
    /// which may move the element to its midpoint, then the subclass hook runs, and only then is
    /// the anchor recorded. The closing calls place the element before its first active frame.
    /// </summary>
    public void OnElementSceneLoaded()
    {
        if (gameCamera != null && transform.parent == null)
        {
            transform.localPosition = TranslatePointToCamera(transform.localPosition);
        }

        MovementInit();
        CustomElementSceneLoaded();

        m_initialPosition = transform.localPosition;
        m_elementSceneLoaded = true;
        MovementUpdate(false);
        RotationUpdate();
    }

     /// <summary>
     /// Starts the shrink-out in UpdateState; turning the collider into a trigger stops it from
     /// physically blocking other bodies while it fades.
     /// </summary>
     public virtual void Die()
     {
         elementState = GameElementStates.Dying;
         if (collider2D != null)
         {
             collider2D.isTrigger = true;
         }
     }

    /// <summary>
    /// Only root objects have their end points shifted into camera space; each call shifts them
    /// again, so it belongs once per load.
    /// </summary>
    public void MovementInit()
     {
         if (transform.parent == null)
         {
             startPosition = TranslatePointToCamera(startPosition);
             endPosition = TranslatePointToCamera(endPosition);
         }

        if (moving)
         {
             // Example: start (0,0,0) and end (4,0,0) give midpoint (2,0,0), length 4 and
             // direction (1,0,0).
             m_midPoint = (startPosition + endPosition) / 2.0f;
             transform.localPosition = m_midPoint;
             m_direction = endPosition - startPosition;
             m_directionLength = m_direction.magnitude;
             m_direction.Normalize();
         }
     }

     public void MovementUpdate(bool accumTime)
     {
         if (!canModifyPosition)
         {
             transform.localPosition = m_initialPosition;
         }

        if (moving)
         {
             if (accumTime)
             {
                 accumulatedMovementTime += directionSign * Time.deltaTime;
             }

            // Clamping at the bound and flipping the sign makes the clock ping-pong. With
            // timeToMove 5, it runs between -2.5 and 2.5, and a full round trip takes 10 seconds.
            if (accumulatedMovementTime >= timeToMove / 2)
             {
                 directionSign = -1;
                 accumulatedMovementTime = timeToMove / 2;
             }

            if (accumulatedMovementTime <= -(timeToMove / 2))
             {
                 directionSign = 1;
                 accumulatedMovementTime = -timeToMove / 2;
             }

            switch (m_movementType)
             {
                 case ElementMovementType.Linear:
                     // The clock fraction lies between -0.5 and 0.5, so with length 4 the element
                     // stays within 2 units of the midpoint and reaches each end at a bound.
                     transform.localPosition = m_midPoint + m_direction * (accumulatedMovementTime / timeToMove) * m_directionLength;
                     break;
                 case ElementMovementType.Sine:
                     // The sine of an angle between -PI/2 and PI/2, times half the length, covers
                     // the same span but slows near the ends.
                     transform.localPosition = m_midPoint + m_direction * (Mathf.Sin(accumulatedMovementTime / timeToMove * Mathf.PI)) * m_directionLength / 2.0f;
                     break;
             }
         }
     }

     public void RotationUpdate()
     {
         if (rotating)
         {
             if (clockwiseRotation)
             {
                 accumulatedRotationTime -= Time.deltaTime;
             }
             else
             {
                 accumulatedRotationTime += Time.deltaTime;
            }

            float time = accumulatedRotationTime / rotationTime;

             // Translate works in the element's own axes and adds the offset to wherever the frame
             // began. The path is an ellipse only because MovementUpdate first resets pinned
             // elements to their anchor.
             transform.Translate(new Vector3(Mathf.Cos(time * Mathf.PI * 2) * rotationRadiusX, Mathf.Sin(time * Mathf.PI * 2) * rotationRadiusY, 0.0f));

             // Wrapping by one period leaves cos and sin unchanged, so the position does not jump.
             if (accumulatedRotationTime >= rotationTime)
             {
                 accumulatedRotationTime -= rotationTime;
             }

            if (accumulatedRotationTime <= -rotationTime)
             {
                 accumulatedRotationTime += rotationTime;
             }
         }
     }

     /// <summary>
     /// Subclass hooks. CustomElementStart runs at the end of Start, and CustomElementSceneLoaded
     /// runs before the anchor is stored. CustomElementUpdate runs on gated active frames, and
     /// ApplyBonus runs when a bonus element touches a firework.
     /// </summary>
     virtual protected void CustomElementStart()
     {
     }

     virtual protected void CustomElementSceneLoaded()
     {
     }

     virtual protected void CustomElementUpdate()
     {
     }

     virtual protected void ApplyBonus()
     {

     }

    /// <summary>
    /// Shifts y down by the camera's orthographic size. With size 5, y 3 becomes -2. With no
    /// gameCamera the point is kept as it is.
    /// </summary>
    protected Vector3 TranslatePointToCamera(Vector3 point)
     {
         if (gameCamera != null)
         {
             point.y -= gameCamera.orthographicSize;
         }
         return point;
     }

     /// <summary>
     /// Spawns the particle prefab as a child at the element's origin, then syncs it at once so the
     /// first particles match the sprite.
     /// </summary>
     private void CreateParticleSystem()
     {
         if (gotParticleSystem && particleSystemPrefab != null)
         {
             m_particleSystem = Instantiate(particleSystemPrefab, gameObject.transform);
             m_particleSystem.transform.localPosition = new Vector3(0,0,0);
         }

         UpdateParticleSystem();
     }

     private void Start()
     {
         m_initialScale = transform.localScale;

        // Only elements that begin in Appearing start tiny; others keep their authored scale from
        // the first frame.
        if (elementState == GameElementStates.Appearing)
         {
             transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
         }

        rigidbody2D = GetComponent<Rigidbody2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        collider2D = GetComponent<Collider2D>();

        CreateParticleSystem();

        CustomElementStart();
     }

     private void UpdateState()
     {
         if (elementState == GameElementStates.Appearing)
         {
             m_appearAccumulatedTime += Time.deltaTime;
             // Example: with timeToAppear 0.5, after 0.25 s the scale is half of m_initialScale;
             // the clamp makes the last frame land exactly on full scale.
             if (m_appearAccumulatedTime >= timeToAppear)
             {
                 m_appearAccumulatedTime = timeToAppear;
                 elementState = GameElementStates.Active;
             }

             transform.localScale = m_initialScale * (m_appearAccumulatedTime / timeToAppear);
         }

        // Dying mirrors appearing and ends at zero scale in the Dead state; this runs on every
        // playing frame, even before scene load.
        if (elementState == GameElementStates.Dying)
         {
             m_disappearAccumulatedTime += Time.deltaTime;
             if (m_disappearAccumulatedTime >= timeToDisappear)
             {
                 m_disappearAccumulatedTime = timeToDisappear;
                 elementState = GameElementStates.Dead;
             }

             transform.localScale = m_initialScale * (1.0f - (m_disappearAccumulatedTime / timeToDisappear));
         }
     }

     private void TeleportTo(GameElement teleportPortal, GameElement target)
     {
         // Ignored while a teleport is in progress, so touching the portal on the next frames does
         // not restart it; a firework also plays a sound at its own volume.
         if (m_teleportState == TeleportStates.Idle && m_teleportPortal == null && m_teleportTarget == null)
         {
             m_teleportPortal = teleportPortal;
             m_teleportTarget = target;
             m_teleportState = TeleportStates.Disappearing;

            if (GetComponent<Firework>() != null)
             {
                 if (SFXController.GetInstance() != null)
                 {
                     SFXController.GetInstance().PlayFake(GetComponent<Firework>().GetFireworkVolume());
                 }
             }
         }
     }

     private void UpdateCollisions()
     {
         if (collider2D != null)
         {
             Collider2D[] contactColliders = new Collider2D[MAX_ELEMENT_CONTACTS];
             collider2D.GetContacts(contactColliders);
             // Each contact is checked against every role in turn, so an element that is both
             // damage and bonus handles both.
             for (int i = 0; i < contactColliders.Length; i++)
             {
                 if (contactColliders[i] != null)
                 {
                     GameObject other = contactColliders[i].gameObject;
                     if (other != null)
                     {
                         if (isDamage)
                         {
                             Firework otherFwk = other.GetComponent<Firework>();
                             if (otherFwk != null)
                             {
                                 // Under Immunity, this damage element breaks instead, and the
                                 // pair stops colliding; without Immunity, the firework dies.
                                 if (gameController.ActiveBonus(GameController.GameBonuses.Immunity))
                                 {
                                     Physics2D.IgnoreCollision(collider2D, otherFwk.collider2D);
                                     Die();
                                     if (SFXController.GetInstance() != null)
                                     {
                                         SFXController.GetInstance().PlayBreakDamage(otherFwk.GetFireworkVolume());
                                     }
                                 }
                                 else
                                 {
                                     otherFwk.Die();
                                 }
                             }
                         }
                         if (isBonus)
                         {
                             Firework otherFwk = other.GetComponent<Firework>();
                             if (otherFwk != null)
                             {
                                 ApplyBonus();
                                 Die();
                                 if (SFXController.GetInstance() != null)
                                 {
                                     SFXController.GetInstance().PlayBonus();
                                 }
                             }
                         }
                         if (teleportable)
                         {
                             EnterPortal enterPortal = other.GetComponent<EnterPortal>();
                             if (enterPortal != null)
                             {
                                 // The exit is read from the entry portal; the actual move happens
                                 // in TeleportUpdate.
                                 TeleportTo(enterPortal, enterPortal.exitPortal);
                             }
                         }
                     }
                 }
             }
         }
     }

     private void TeleportUpdate()
     {
         // Runs on every gated active frame, and Idle keeps the clocks and references cleared. In
         // the other phases, the appear and disappear clocks track the teleport scale, so dying
         // mid-teleport continues from the current size.
         m_teleportAccumulatedTime += Time.deltaTime;

         switch (m_teleportState)
         {
             case TeleportStates.Idle:
                 m_appearAccumulatedTime = 0.0f;
                 m_disappearAccumulatedTime = 0.0f;
                 m_teleportAccumulatedTime = 0.0f;
                 m_teleportPortal = null;
                 m_teleportTarget = null;
                 break;
             case TeleportStates.Disappearing:
                 // Example: with timeToTeleport 0.1, after 0.05 s the element is at half scale and
                 // held on the entry portal.
                 if (m_teleportAccumulatedTime > timeToTeleport)
                 {
                     m_teleportAccumulatedTime = timeToTeleport;
                     m_teleportState = TeleportStates.ActualTeleport;
                     // Clearing the portal on the last shrinking frame stops pinning the element
                     // to it.
                     m_teleportPortal = null;
                 }

                 m_disappearAccumulatedTime = m_teleportAccumulatedTime / timeToTeleport * timeToDisappear;
                 m_appearAccumulatedTime = (1.0f - m_teleportAccumulatedTime / timeToTeleport) * timeToAppear;
                 transform.localScale = m_initialScale * (1.0f - m_teleportAccumulatedTime / timeToTeleport);

                 if (m_teleportPortal != null)
                 {
                     transform.position = m_teleportPortal.transform.position;
                 }

                 break;
             case TeleportStates.ActualTeleport:
                 // This phase lasts one frame, and a firework's initialPosition follows the jump
                 // to the exit.
                 transform.position = m_teleportTarget.transform.position;
                 m_teleportState = TeleportStates.Appearing;
                 m_teleportAccumulatedTime = 0.0f;

                 Firework firework = GetComponent<Firework>();
                 if (firework != null)
                 {
                     firework.initialPosition = transform.position;
                 }

                 m_teleportTarget = null;
                 break;
             case TeleportStates.Appearing:
                 if (m_teleportAccumulatedTime > timeToTeleport)
                 {
                     m_teleportAccumulatedTime = timeToTeleport;
                     m_teleportState = TeleportStates.Idle;
                     m_teleportPortal = null;
                     m_teleportTarget = null;
                 }

                 m_disappearAccumulatedTime = (1.0f - m_teleportAccumulatedTime / timeToTeleport) * timeToDisappear;
                 m_appearAccumulatedTime = m_teleportAccumulatedTime / timeToTeleport * timeToAppear;
                 transform.localScale = m_initialScale * (m_teleportAccumulatedTime / timeToTeleport);
                 break;
         }
     }

     private void BonusUpdate()
     {
         if (isBonus)
         {
             // The sine term maps to 0..1, so with multiplier 1.25 the scale pulses between 1 and
             // 1.25 times m_initialScale; the active time drives the phase.
             transform.localScale = m_initialScale * ((Mathf.Sin(m_activeAccumulatedTime * bonusScaleRate) * 0.5f + 0.5f) * (bonusScaleMultiplier - 1.0f) + 1.0f);
         }
     }

     /// <summary>
     /// Matches the particles to the sprite. Size comes from the pixel rect over pixels per unit
     /// times lossy scale, rotation from the negated z angle in radians, plus the sprite's colour
     /// and texture.
     /// </summary>
     private void UpdateParticleSystem()
     {
         if (m_particleSystem != null && spriteRenderer != null)
         {
             var ps = m_particleSystem.GetComponent<ParticleSystem>();
             if (ps != null)
             {
                 if (!ps.isPlaying)
                 {
                     ps.Play();
                 }

                var size = spriteRenderer.sprite.rect.size;
                 // Example: a 100 by 50 pixel sprite at 100 pixels per unit and scale 2 gives 2 by
                 // 1 units.
                 Vector3 worldSize = size / spriteRenderer.sprite.pixelsPerUnit;
                 worldSize.x *= transform.lossyScale.x;
                 worldSize.y *= transform.lossyScale.y;
                 
                 var main = ps.main;
                 main.startSize3D = true;
                 main.startSizeX = worldSize.x;
                 main.startSizeY = worldSize.y;
                 var rot = main.startRotation;
                 rot.constant = transform.rotation.eulerAngles.z * -1 * Mathf.Deg2Rad;
                 main.startRotation = rot;
                 main.startColor = spriteRenderer.color;
             }
             var psRenderer = m_particleSystem.GetComponent<ParticleSystemRenderer>();
             if (psRenderer != null)
             {
                 psRenderer.material.mainTexture = spriteRenderer.sprite.texture;
             }
         }
     }

     // Update is called once per frame
     private void Update()
     {
        if (gameController != null)
        {
            if (gameController.IsGamePlaying())
            {
                // Bodies are woken while playing and put to sleep otherwise, so physics pauses
                // with the game.
                if (!rigidbody2D.IsAwake())
                {
                    rigidbody2D.WakeUp();
                }

                UpdateState();

                if (m_elementSceneLoaded && elementState == GameElementStates.Active)
                {
                    if (moving || rotating)
                    {
                        // Moving or rotating elements stay pinned to their anchor and never
                        // teleport.
                        canModifyPosition = false;
                        teleportable = false;
                    }

                    if (gotFireworkInGame || GetComponent<Cannon>() != null || GetComponent<FirstTutorialText>() != null)
                    {
                        // Movement runs before rotation, so the orbit offset is added to the path
                        // position; collisions run before TeleportUpdate, so a portal hit starts
                        // shrinking in the same frame.
                        MovementUpdate(true);
                        RotationUpdate();

                        UpdateCollisions();
                        TeleportUpdate();

                        BonusUpdate();
                        UpdateParticleSystem();

                        CustomElementUpdate();
                    }

                    // Advanced only on active frames, so the bonus pulse pauses otherwise.
                    m_activeAccumulatedTime += Time.deltaTime;
                }
                else if (m_particleSystem != null)
                {
                    // Outside the Active state, or before scene load, the particles stop emitting.
                    m_particleSystem.GetComponent<ParticleSystem>().Stop();
                }
            }
            else
            {
                rigidbody2D.Sleep();
            }

            // A SlowBonus gets its hook every frame, playing or not, in addition to any
            // active-frame call above.
            if (GetComponent<SlowBonus>() != null)
            {
                CustomElementUpdate();
            }
        }
     }
 }
