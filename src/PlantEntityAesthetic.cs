using System;

/// <summary>
/// The look of a plant at one stage (set in the editor).
/// </summary>
[Serializable]
public class PlantEntityAesthetic
{
}
