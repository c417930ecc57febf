/*
 * Laser element that cycles off and on, fading its sprite's alpha and keeping its damage role on
 * while fully visible. Each frame, CustomElementUpdate steps the cycle: Idle for timeInactive, a
 * fade-in at appearSpeed, Active for timeActive, a fade-out, then repeat. Infinte keeps damage on
 * without timing and leaves alpha unchanged.
 */
using UnityEngine;

public class Laser : GameElement
{
    public enum LaserStates
    {
        Idle,
        Appearing,
        Active,
        Disappearing,
        Infinte
    }

    public LaserStates m_laserState;

    public float timeActive = 5.0f;
    public float timeInactive = 5.0f;
    public float appearSpeed = 10.0f;

    private float m_stateTime;

    private SpriteRenderer m_spriteRenderer;

    protected override void CustomElementStart()
    {
    }

    protected override void CustomElementSceneLoaded()
    {
        // Fetched at scene load; until then, UpdateState does nothing.
        m_spriteRenderer = GetComponent<SpriteRenderer>();
    }

    private void UpdateState()
    {
        if (m_spriteRenderer)
        {
            // Alpha is read back from the sprite each frame, so fades continue from its current
            // value.
            Color color = m_spriteRenderer.color;

            m_stateTime += Time.deltaTime;
            switch (m_laserState)
            {
                case LaserStates.Idle:
                    if (m_stateTime >= timeInactive)
                    {
                        m_laserState = LaserStates.Appearing;
                        m_stateTime = 0.0f;
                        color.a = 0.0f;
                        isDamage = false;
                    }

                    // Idle keeps the laser invisible and harmless on every frame, not only when it
                    // is entered.
                    color.a = 0.0f;
                    isDamage = false;
                    break;
                case LaserStates.Appearing:
                    // Example: with appearSpeed 10, a full fade in or out takes about 0.1 s.
                    color.a += Time.deltaTime * appearSpeed;
                    if (color.a >= 1.0f)
                    {
                        color.a = 1.0f;
                        m_laserState = LaserStates.Active;
                        m_stateTime = 0.0f;
                        isDamage = true;
                    }

                    break;
                case LaserStates.Active:
                    if (m_stateTime >= timeActive)
                    {
                        color.a = 1.0f;
                        m_laserState = LaserStates.Disappearing;
                        m_stateTime = 0.0f;
                        isDamage = false;
                    }

                    // Active holds full alpha and damage for its whole span.
                    color.a = 1.0f;
                    isDamage = true;
                    break;
                case LaserStates.Disappearing:
                    color.a -= Time.deltaTime * appearSpeed;
                    if (color.a <= 0.0f)
                    {
                        color.a = 0.0f;
                        m_laserState = LaserStates.Idle;
                        m_stateTime = 0.0f;
                        isDamage = false;
                    }
                    // Damage stays off through the whole fade-out.
                    isDamage = false;
                    break;
                case LaserStates.Infinte:
                    m_stateTime = 0.0f;
                    isDamage = true;
                    break;
            }

            // Written back once after the switch, since each branch edits only the local copy.
            m_spriteRenderer.color = color;
        }
    }

    protected override void CustomElementUpdate()
    {
        UpdateState();
    }
}
