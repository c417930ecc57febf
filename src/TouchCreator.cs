/// <summary>
/// Declared by InputHelper for fake touches; nothing creates one.
/// </summary>
public class TouchCreator
{
}
