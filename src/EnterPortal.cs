/*
 * Game element that carries a reference to another element, exitPortal.
 */
using UnityEngine;

public class EnterPortal : GameElement
{
    public GameElement exitPortal;

    public EnterPortal()
    { }
}
