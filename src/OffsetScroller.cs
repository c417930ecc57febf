/*
 * Scrolls the main texture of this object's shared material sideways while the game is playing,
 * then puts the original offset back when disabled. The stored y offset is kept throughout.
 */
using UnityEngine;

public class OffsetScroller : MonoBehaviour
{
	public float scrollSpeed;
	public GameController gameController;

	private Renderer m_planeRenderer;
	/// <summary>
	/// Grows only while the game is playing, so a pause freezes the scroll position.
	/// </summary>
	private float m_accumulatedTime = 0.0f;
	private Vector2 m_savedOffset = Vector2.zero;

	// Use this for initialization
	void Start () 
	{
		m_planeRenderer = GetComponent<Renderer>();

		if (m_planeRenderer != null) 
		{
			m_savedOffset = m_planeRenderer.sharedMaterial.GetTextureOffset ("_MainTex");
		}
	}

	// Update is called once per frame
	void Update () 
	{
		if (m_planeRenderer != null && gameController != null && gameController.IsGamePlaying()) 
		{
			m_accumulatedTime += Time.deltaTime;
			// Wraps into 0 to 1; with speed 0.3 after 5 seconds, 1.5 wraps to 0.5.
			float offset = Mathf.Repeat (m_accumulatedTime * scrollSpeed, 1);
			Vector2 newOffset = new Vector2 (offset, m_savedOffset.y);
			m_planeRenderer.sharedMaterial.SetTextureOffset ("_MainTex", newOffset);
		}
	}

	void OnDisable()
	{
		if (m_planeRenderer != null) 
		{
			m_planeRenderer.sharedMaterial.SetTextureOffset ("_MainTex", m_savedOffset);
		}
	}
}
