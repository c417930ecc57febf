using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class SmileyScript : MonoBehaviour 
{
	public const float SMILEY_DISAPPEAR_MULTIPLIER = 1f;

	public GameController gameController;

	private SpriteRenderer m_spriteRenderer;

	private float m_alpha;

	// Use this for initialization
	void Start () 
	{
		m_spriteRenderer = GetComponent<SpriteRenderer>();
		m_alpha = m_spriteRenderer.color.a;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (gameController != null) 
		{
			Color newColor = m_spriteRenderer.color;

			// While a firework is in play, the face's alpha follows the charge, scaled by the
			// alpha it started with.
			if (GameElement.gotFireworkInGame) 
			{
				newColor.a = Firework.chargedPercentage * m_alpha;
			}
			else
			{
				if (newColor.a > 0) 
				{
					// Fades by 1 per second, so a fully opaque face vanishes in about a
					// second.
					newColor.a -= SMILEY_DISAPPEAR_MULTIPLIER * Time.deltaTime;
				}

				// Keeps alpha from going below zero.
				if (newColor.a <= 0) 
				{
					newColor.a = 0.0f;
				}
			}

			m_spriteRenderer.color = newColor;
		}
	}
}
