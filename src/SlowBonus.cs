/*
 * Grants the slow bonus for slowTime seconds when applied, and freezes its animation whenever the
 * game is not playing.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class SlowBonus : GameElement
{
	private Animator m_animator;

	public float slowTime = 1.0f;

	/// <summary>
	/// Tracks the last speed written, so the animator is touched only when the playing state
	/// changes; starting true means the first paused frame stops it.
	/// </summary>
	private bool m_playing = true;

	//-------------------------------------------------------------------------------
	//GameElement's functions implementations
	//-------------------------------------------------------------------------------

	protected override void CustomElementStart()
	{
		m_animator = GetComponent<Animator> ();
	}

	protected override void ApplyBonus()
	{
		gameController.SetBonusTime (GameController.GameBonuses.Slow, slowTime);
	}

	protected override void CustomElementUpdate()
	{
		if (m_animator != null) 
		{
			if (gameController.IsGamePlaying()) 
			{
				if (!m_playing) 
				{
					m_animator.speed = 1.0f;
					m_playing = true;
				}
			} 
			else 
			{
				if (m_playing) 
				{
					m_animator.speed = 0.0f;
					m_playing = false;
				}
			}
		}
	}
}
