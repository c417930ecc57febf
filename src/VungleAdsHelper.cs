/// <summary>
/// Adds nothing to AdHelper, so every ad call keeps the base no-op behaviour.
/// </summary>
public class VungleAdsHelper : AdHelper
{
	public VungleAdsHelper()
    { }
}
