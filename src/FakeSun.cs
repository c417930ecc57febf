/*
 * Placeholder element. When CreateSun is called, it spawns a Sun from sunPrefab with its own
 * rotation and the configured positions, movement flag and move time, then calls Die on itself. It
 * does nothing while Dying or Dead, or when there is no prefab.
 */
using UnityEngine;

public class FakeSun : GameElement
{
    public Sun sunPrefab;
    public Vector3 sunPosition;
    public bool sunMoves;
    public Vector3 sunStartPosition = Vector3.zero;
    public Vector3 sunEndPosition = Vector3.zero;
    public float sunTimeToMove = 5f;

    public FakeSun()
    { }

    public void CreateSun()
    {
        if(elementState != GameElementStates.Dying && elementState != GameElementStates.Dead && sunPrefab != null)
        {
            Sun sunInstance = gameController.InstantiateNewGameElement(sunPrefab).gameObject.GetComponent<Sun>();
            sunInstance.transform.position = sunPosition;
            sunInstance.transform.rotation = transform.rotation;

            sunInstance.startPosition = sunStartPosition;
            sunInstance.endPosition = sunEndPosition;
            sunInstance.moving = sunMoves;
            sunInstance.timeToMove = sunTimeToMove;

            if(sunInstance.moving == false)
            {
                // Only a stationary sun is moved through TranslatePointToCamera; a moving sun
                // keeps sunPosition as given.
                sunInstance.transform.position = TranslatePointToCamera(sunInstance.transform.position);
            }

            // If the sun has any movement at the begining of its creation
            sunInstance.MovementInit();
            // Runs one initialisation, movement and rotation step right away, at creation.
            sunInstance.MovementUpdate(false);
            sunInstance.RotationUpdate();

            Die();
        }
    }

    protected override void CustomElementStart()
    { }

    protected override void CustomElementSceneLoaded()
    { }

    protected override void CustomElementUpdate()
    { }
}
