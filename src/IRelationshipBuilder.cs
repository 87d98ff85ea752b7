/// <summary>
/// Builds an AI relationship object for a given tracked object.
/// </summary>
public interface IRelationshipBuilder
{
    AIIRelationship GenerateRelationship(ITrackedObject uid);
}
