/// <summary>
/// An object the AI can perceive.
/// </summary>
public interface IPerceivableObject
{
}
