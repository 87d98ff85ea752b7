/// <summary>
/// A reusable stream and the one-element argument array that sends it: the receiver reads its
/// parameters from the stream in order. Buffered RPCs hold references to it; it goes back to the
/// pool only when none is left. A frame lease is reclaimed by the pool at the end of the frame and
/// must not be buffered.
/// </summary>
public class BitStreamPooled
{
    public uLink.BitStream Stream;
    public object[] ArgsBuffer;
    public bool FrameLease { get; internal set; }
    internal int Tag;
    private int _references;

    internal BitStreamPooled()
    {
        Clear();
    }

    public void WriteArgs(object[] args)
    {
        for (int i = 0; i < args.Length; i++)
        {
            Stream.Write(args[i]);
        }
    }

    public void AddReference()
    {
        _references++;
    }

    public void RemoveReference()
    {
        _references--;
    }

    public bool HasReference()
    {
        return _references > 0;
    }

    internal void Clear()
    {
        Stream = new uLink.BitStream(false);
        ArgsBuffer = new object[] { Stream };
        _references = 0;
    }
}
