/*
 * Spins the portal about z at 50 degrees per second.
 */
using UnityEngine;

public class PortalRotate : MonoBehaviour 
{
	private const float PORTAL_ROTATE_SPEED = 50.0f;

	public bool isEnterPortal;

	// Update is called once per frame
	void Update () 
	{
		float multiplier = 1.0f;

		if (!isEnterPortal) 
		{
			// Exit portals spin the opposite way.
			multiplier = -1.0f;
		}

		transform.Rotate (0.0f, 0.0f, Time.deltaTime * PORTAL_ROTATE_SPEED * multiplier);
	}
}
