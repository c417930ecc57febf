/*
 * Scrolls the material texture vertically while the game plays, and restores the starting offset
 * and tiling when disabled. The offset is elapsed play time times scrollSpeed, wrapped into 0..1
 * and scaled by the saved vertical tiling; the horizontal offset stays as saved.
 */
using UnityEngine;

public class HeightOffsetScroller : MonoBehaviour
{
    public float scrollSpeed;

    public GameController gameController;

    private Renderer m_planeRenderer;
    private float m_accumulatedTime;

    private Vector2 m_savedOffset = Vector2.zero;
    private Vector2 m_savedTiling = Vector2.zero;

    private void Start()
    {
        m_planeRenderer = GetComponent<Renderer>();
        if (m_planeRenderer != null)
        {
            m_savedOffset = m_planeRenderer.sharedMaterial.GetTextureOffset("_MainTex");
            m_savedTiling = m_planeRenderer.sharedMaterial.GetTextureScale("_MainTex");
        }
    }

    private void Update()
    {
        if (m_planeRenderer != null && gameController != null && gameController.IsGamePlaying())
        {
            m_accumulatedTime += Time.deltaTime;
            // Example: with scrollSpeed 0.1, after 12 s the value 1.2 wraps to 0.2.
            float offset = Mathf.Repeat(m_accumulatedTime * scrollSpeed, 1.0f);
            Vector2 bgOffset = new Vector2(m_savedOffset.x, offset * m_savedTiling.y);
            // The shared material is the asset every renderer using it draws with, hence the
            // restore in OnDisable.
            m_planeRenderer.sharedMaterial.SetTextureOffset("_MainTex", bgOffset);
        }
    }

    private void OnDisable()
    {
        if (m_planeRenderer != null)
        {
            m_planeRenderer.sharedMaterial.SetTextureOffset("_MainTex", m_savedOffset);
            m_planeRenderer.sharedMaterial.SetTextureScale("_MainTex", m_savedTiling);
        }
    }
}
