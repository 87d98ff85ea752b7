/// <summary>
/// An AI's relationship to a place (a grid cell), such as a safe place or a suited climate.
/// </summary>
public class AIRelationshipPlace
{
}
