/// <summary>
/// Like LoadBalancer, but without a frame budget: every registered item runs each time its
/// period (1 / GetThinksPerSecond) has passed.
/// </summary>
public class LoadBalancerGuaranteed : LoadBalancerBase<LoadBalancerGuaranteed>
{
    protected override float GetFrameBudget()
    {
        return float.PositiveInfinity;
    }
}
