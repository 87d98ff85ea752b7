/// <summary>
/// A critically damped spring (unit mass) that eases a value towards a target, integrated with
/// fourth-order Runge-Kutta. RK4Spring steps a value and velocity kept by the caller and records
/// the target and the result in TargetValue and CurrentValue.
/// </summary>
public class SpringFloat
{
    private const float Stiffness = 100f;
    private const float Damping = 20f;

    public float TargetValue;
    public float CurrentValue;

    public SpringFloat(float value)
    {
        TargetValue = value;
        CurrentValue = value;
    }

    public void RK4Spring(float target, ref float value, ref float velocity, float dt)
    {
        float a1 = Acceleration(target, value, velocity);
        float v2 = velocity + a1 * dt * 0.5f;
        float a2 = Acceleration(target, value + velocity * dt * 0.5f, v2);
        float v3 = velocity + a2 * dt * 0.5f;
        float a3 = Acceleration(target, value + v2 * dt * 0.5f, v3);
        float v4 = velocity + a3 * dt;
        float a4 = Acceleration(target, value + v3 * dt, v4);

        value += dt / 6f * (velocity + 2f * v2 + 2f * v3 + v4);
        velocity += dt / 6f * (a1 + 2f * a2 + 2f * a3 + a4);
        TargetValue = target;
        CurrentValue = value;
    }

    private static float Acceleration(float target, float value, float velocity)
    {
        return Stiffness * (target - value) - Damping * velocity;
    }
}
