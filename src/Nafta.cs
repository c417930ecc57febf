using UnityEngine;

public class Nafta : GameElement 
{
	/// <summary>
	/// Degrees per second around Z.
	/// </summary>
	public const float NAFTA_SPEED = 5.0f;

	protected override void CustomElementStart()
	{

	}

	protected override void CustomElementSceneLoaded()
	{

	}

	protected override void CustomElementUpdate()
	{
		//This object rotate all the time boss
		transform.Rotate (new Vector3 (0, 0, Time.deltaTime * NAFTA_SPEED));
	}
}
