/*
 * Scrolls a mesh's material while the game plays, driving both the texture offset and the
 * _TextHeight shader value from one offset kept below 1. OnDisable puts back the values saved in
 * Start.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class JapaneseText : MonoBehaviour
{
    public float moveSpeed = 0.1f;
    public float differenceMultiplier = 2.0f;

    public GameController gameController;

    private MeshRenderer m_meshRenderer;
    private float m_offset;
    private float m_savedTextHeight;
    private Vector2 m_savedOffset;

    private void Start()
    {
        m_meshRenderer = GetComponent<MeshRenderer>();
        if (m_meshRenderer != null)
        {
            // Saved so OnDisable can put them back.
            m_savedTextHeight = m_meshRenderer.sharedMaterial.GetFloat("_TextHeight");
            m_savedOffset = m_meshRenderer.sharedMaterial.GetTextureOffset("_MainTex");
        }
    }

    // Update is called once per frame
    private void Update()
    {
        // Outside play, the offset freezes where it stopped.
        if (gameController != null && gameController.IsGamePlaying())
        {
            m_offset += Time.deltaTime * moveSpeed;
            if (m_offset >= 1.0f)
            {
                // Example: moveSpeed 0.1 reaches 1.0 after 10 s; subtracting 1, rather than
                // zeroing, keeps any overshoot.
                m_offset--;
            }

            if (m_meshRenderer != null)
            {
                // With differenceMultiplier 2, the height runs from 0 to just under 2 while the
                // texture offset runs from 0 to 1.
                m_meshRenderer.sharedMaterial.SetFloat("_TextHeight", m_offset * differenceMultiplier);
                m_meshRenderer.sharedMaterial.SetTextureOffset("_MainTex", new Vector2(0.0f, m_offset));
            }
        }
    }

    /// <summary>
    /// Puts back the saved height and offset, because the shared material keeps the change.
    /// </summary>
    private void OnDisable()
    {
        if (m_meshRenderer != null)
        {
            m_meshRenderer.sharedMaterial.SetFloat("_TextHeight", m_savedTextHeight);
            m_meshRenderer.sharedMaterial.SetTextureOffset("_MainTex", m_savedOffset);
        }
    }
}
