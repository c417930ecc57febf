/*
 * Bonus element that gives the game controller the Immunity bonus with immunityTime.
 */
using UnityEngine;

public class ImmunityBonus : GameElement
{
    public float immunityTime = 1.0f;

    protected override void ApplyBonus()
    {
        gameController.SetBonusTime(GameController.GameBonuses.Immunity, immunityTime);
    }
}
