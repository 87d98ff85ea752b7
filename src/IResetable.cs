/// <summary>
/// An object that is reused in place; Reset returns it to its blank state.
/// </summary>
public interface IResetable
{
    void Reset();
}
