/*
 * Spawns a DamageBall at its own position every timeToThrow seconds and throws it along the
 * cannon's facing, at speed throwIntensity. With followPlayer and a playerFirework set, it turns
 * each frame to face the firework before the throw timer runs, and makes each thrown ball's
 * collider a trigger.
 */
using UnityEngine;

public class DamageCannon : GameElement
{
    public DamageBall damageBallPrefab;
    public bool followPlayer;
    public Firework playerFirework;
    public float timeToThrow = 5f;
    public float throwIntensity = 10f;

    private float m_accumulatedThrowTime = 0f;

    protected override void CustomElementStart()
    { }

    protected override void CustomElementSceneLoaded()
    { }

    private void Throw()
    {
        if(damageBallPrefab != null)
        {
            DamageBall damageBall = gameController.InstantiateNewGameElement(damageBallPrefab).gameObject.GetComponent<DamageBall>();
            if(damageBall != null)
            {
                damageBall.transform.position = transform.position;
                damageBall.SetThrowTask(new Vector2(-Mathf.Sin(transform.localRotation.eulerAngles.z * Mathf.Deg2Rad) * throwIntensity, Mathf.Cos(transform.localRotation.eulerAngles.z * Mathf.Deg2Rad) * throwIntensity));
                if(followPlayer)
                {
                    Collider2D damageBallCollider = damageBall.GetComponent<Collider2D>();
                    if (damageBallCollider != null)
                    {
                        damageBallCollider.isTrigger = true;
                    }
                }
            }
        }
    }

    private void UpdateThrow()
    {
        m_accumulatedThrowTime += Time.deltaTime;
        if(m_accumulatedThrowTime >= timeToThrow)
        {
            // Subtracting keeps the overshoot: 5.1 s with timeToThrow 5 leaves 0.1 s, so throws
            // don't drift. At most one throw happens per frame.
            m_accumulatedThrowTime -= timeToThrow;
            Throw();
        }
    }

    protected override void CustomElementUpdate()
    {
        if(followPlayer && playerFirework != null)
        {
            Vector3 screenPoint = playerFirework.transform.position - transform.position;
            
            Vector2 directionVector = new Vector2(screenPoint.x, screenPoint.y);
            directionVector.Normalize();

            // Atan2(-x, y) inverts the (-sin, cos) direction used by Throw, so the ball heads at
            // the firework. A target straight left, (-1, 0), gives 90°.
            transform.eulerAngles = new Vector3(0f, 0f, Mathf.Atan2(-directionVector.x, directionVector.y) * Mathf.Rad2Deg);
        }
        UpdateThrow();
    }
}
