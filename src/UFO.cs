using UnityEngine;

/// <summary>
/// Flies toward the main firework, which GameController hands it every frame.
/// </summary>
public class UFO : GameElement
{
    public float speed = 1.0f;

    private Firework m_mainFirework;

    public void SetMainFirework(Firework firework)
    {
        m_mainFirework = firework;
    }

    protected override void CustomElementUpdate()
    {
        if (m_mainFirework != null)
        {
            transform.position = Vector3.MoveTowards(transform.position, m_mainFirework.transform.position, speed * Time.deltaTime);
        }
    }
}
