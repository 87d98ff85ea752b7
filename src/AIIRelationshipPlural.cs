/// <summary>
/// Relationship interface that redeclares Tick with new, hiding the inherited AIIRelationship
/// declaration.
/// </summary>
public interface AIIRelationshipPlural : AIIRelationship
{
	new void Tick( float delta, bool isPerceived, float sentimentDelta );
}
