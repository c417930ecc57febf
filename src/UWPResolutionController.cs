/*
 * Component holding a texture, a font and an aspect-ratio flag, with no methods.
 */
using UnityEngine;

public class UWPResolutionController : MonoBehaviour
{
    public Texture blackScreenTexture;
    public Font vcrFont;

    private bool m_goodAspectRatio = true;
}
