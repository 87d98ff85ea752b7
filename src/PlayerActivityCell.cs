/// <summary>
/// A world cell that becomes active while players are active in it and later expires; its
/// IActivityConsumers are told of both.
/// </summary>
public class PlayerActivityCell
{
}
