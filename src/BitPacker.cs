/// <summary>
/// Packs flags into as few bytes as they need: a bit count, then the bits, eight to a byte.
/// </summary>
public class BitPacker
{
    private ulong _bits;
    private int _count;
    private int _readIndex;

    public void Reset()
    {
        _bits = 0;
        _count = 0;
        _readIndex = 0;
    }

    public void WriteBit(bool value)
    {
        if (value)
        {
            _bits |= 1UL << _count;
        }
        _count++;
    }

    public bool ReadBit()
    {
        return (_bits & (1UL << _readIndex++)) != 0;
    }

    public void WriteToStream(uLink.BitStream stream)
    {
        stream.WriteByte((byte)_count);
        for (int i = 0; i < _count; i += 8)
        {
            stream.WriteByte((byte)(_bits >> i));
        }
    }

    public void ReadFromStream(uLink.BitStream stream)
    {
        Reset();
        _count = stream.ReadByte();
        for (int i = 0; i < _count; i += 8)
        {
            _bits |= (ulong)stream.ReadByte() << i;
        }
    }
}
