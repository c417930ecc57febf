/// <summary>
/// The target the firework must be touching when its charge completes. FakeSun and the last Moon
/// create it; the level scenes place it.
/// </summary>
public class Sun : GameElement
{
}
