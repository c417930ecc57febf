/*
 * Stores a requested velocity from SetThrowTask and applies it once to the Rigidbody2D on the next
 * update; without a rigidbody2D the request stays pending.
 */
using UnityEngine;

public class DamageBall : GameElement
{
    private bool m_throwTask = false;
    Vector2 m_direction = Vector2.zero;

    public DamageBall()
    { }

    public void SetThrowTask(Vector2 direction)
    {
        m_direction = direction;
        m_throwTask = true;
    }

    protected override void CustomElementStart()
    { }

    protected override void CustomElementSceneLoaded()
    { }

    private void ThrowUpdate()
    {
        if(m_throwTask && rigidbody2D != null)
        {
            rigidbody2D.velocity = m_direction;
            m_throwTask = false;
        }
    }

    protected override void CustomElementUpdate()
    {
        ThrowUpdate();
    }
}
