/*
 * Spawns a chain of successors from one list of placement, movement and rotation settings. Calling
 * Iteration on a live moon creates the next moon from the following entry, gives it the same
 * prefabs and list with its index advanced, and then makes the current moon die. When that next
 * entry is the list's last one, a sun is spawned there instead, so the final entry belongs to the
 * sun. A moon with reverseProps set flips the list in place at start, so the chain walks the
 * entries backwards.
 */
using UnityEngine;

public class Moon : GameElement 
{
	[System.Serializable]
	public struct MoonProperty
	{
		public Vector3 position;

		public bool moving;
		public Vector3 startPosition;
		public Vector3 endPosition;
		public float timeToMove;

		public bool rotating;
		public bool clockwiseRotation;
		public float rotationRadiusX;
		public float rotationRadiusY;
		public float rotationTime;
	};

	public Moon moonPrefab;
	public Sun sunPrefab;
	public MoonProperty[] moonProps;

	/// <summary>
	/// Index into moonProps of the entry this moon was built from; each spawned moon gets this
	/// value plus one.
	/// </summary>
	public int iteration;
	public bool reverseProps;

	//-------------------------------------------------------------------------------

	public void Iteration()
	{
		// A moon that is already dying or dead does nothing, so repeated calls cannot spawn extra
		// successors.
		if (elementState != GameElementStates.Dying && elementState != GameElementStates.Dead) 
		{
			if (moonPrefab != null) 
			{
				// With five entries, iterations 0, 1 and 2 spawn moons from entries 1, 2 and 3,
				// while iteration 3 fails this test and spawns the sun from entry 4.
				if (iteration + 1 < moonProps.Length - 1) 
				{
					GameElement newGameElement = gameController.InstantiateNewGameElement (moonPrefab, moonProps [iteration + 1].position, t => 
						{
							t.moving = moonProps [iteration + 1].moving;
							t.startPosition = moonProps [iteration + 1].startPosition;
							t.endPosition = moonProps [iteration + 1].endPosition;
							t.timeToMove = moonProps [iteration + 1].timeToMove;

							t.rotating = moonProps [iteration + 1].rotating;
							t.clockwiseRotation = moonProps [iteration + 1].clockwiseRotation;
							t.rotationRadiusX = moonProps [iteration + 1].rotationRadiusX;
							t.rotationRadiusY = moonProps [iteration + 1].rotationRadiusY;
							t.rotationTime = moonProps [iteration + 1].rotationTime;
							// Only moons get a random tilt between -45 and 45 degrees about z; the
							// sun callback sets no rotation.
							t.transform.rotation = Quaternion.Euler(0, 0, Random.Range(-45f, 45f));

							return 0;
						});

					Moon localMoon = newGameElement.gameObject.GetComponent<Moon> ();
					if (localMoon != null) 
					{
						localMoon.moonPrefab = moonPrefab;
						localMoon.sunPrefab = sunPrefab;
						// Arrays are references, so every moon in the chain shares this one list,
						// and reverseProps is cleared so the child does not flip it a second time.
						localMoon.moonProps = moonProps;
						localMoon.iteration = iteration + 1;
						localMoon.reverseProps = false;
					}
				} 
				else 
				{
					if (sunPrefab != null) 
					{
						GameElement newGameElement = gameController.InstantiateNewGameElement (sunPrefab, moonProps [iteration + 1].position, t => 
							{
								t.moving = moonProps [iteration + 1].moving;
								t.startPosition = moonProps [iteration + 1].startPosition;
								t.endPosition = moonProps [iteration + 1].endPosition;
								t.timeToMove = moonProps [iteration + 1].timeToMove;

								t.rotating = moonProps [iteration + 1].rotating;
								t.clockwiseRotation = moonProps [iteration + 1].clockwiseRotation;
								t.rotationRadiusX = moonProps [iteration + 1].rotationRadiusX;
								t.rotationRadiusY = moonProps [iteration + 1].rotationRadiusY;
								t.rotationTime = moonProps [iteration + 1].rotationTime;

								return 0;
							});
					}
				}
			}

			// Runs whether or not anything was spawned.
			Die ();
		}
	}

	//-------------------------------------------------------------------------------
	//GameElement's functions implementations
	//-------------------------------------------------------------------------------

	protected override void CustomElementStart()
	{
		if (reverseProps) 
		{
			// Swaps pairs from both ends toward the middle; with an odd length the middle entry
			// stays where it is.
			for (int i = 0; i < moonProps.Length / 2; i++) 
			{
				MoonProperty tmp = moonProps[i];
				moonProps [i] = moonProps [moonProps.Length - i - 1];
				moonProps [moonProps.Length - i - 1] = tmp;
			}
		}
	}

	protected override void CustomElementSceneLoaded()
	{
		
	}

	protected override void CustomElementUpdate()
	{
		
	}
}
