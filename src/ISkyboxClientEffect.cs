/// <summary>
/// A client-only effect for the skybox.
/// </summary>
public interface ISkyboxClientEffect
{
    void Teardown();
    void SetWeight(float weight);
    /// <summary>
    /// Driven with the elapsed frame time, on the client only.
    /// </summary>
    void Tick(float deltaTime);
}
