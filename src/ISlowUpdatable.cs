/// <summary>
/// Object ticked at its own rate, reporting thinks per second.
/// </summary>
public interface ISlowUpdatable
{
    float GetThinksPerSecond();
    float SlowUpdate(float tickSizes);
    HurtMonoBehavior GetBehavior();
}
