/// <summary>
/// One sample of a HistoryBufferNonSeq: its time and its data.
/// </summary>
public class HistoryBufferTimeContainerNonSeq<T> where T : class, IResetable, new()
{
    public double Time;
    public T Data = new T();
}

/// <summary>
/// Time-stamped samples in increasing time order, for interpolating between the two around a
/// moment. Holds the last Capacity samples; slots are allocated once and reused.
/// </summary>
public class HistoryBufferNonSeq<T> where T : class, IResetable, new()
{
    private const int Capacity = 32;
    private readonly HistoryBufferTimeContainerNonSeq<T>[] _slots = new HistoryBufferTimeContainerNonSeq<T>[Capacity];
    private int _head;

    public HistoryBufferNonSeq()
    {
        for (int i = 0; i < Capacity; i++)
        {
            _slots[i] = new HistoryBufferTimeContainerNonSeq<T>();
        }
    }

    public void Clear()
    {
        _head = 0;
    }

    /// <summary>
    /// Number of samples saved since the last Clear.
    /// </summary>
    public int HeadIndex()
    {
        return _head;
    }

    /// <summary>
    /// The reset data of a new sample at this time, for the caller to fill. A time before the
    /// newest sample is rejected with null (a late packet); the newest sample's own time gives
    /// that sample again.
    /// </summary>
    public T GetForSave(double time)
    {
        if (_head > 0 && time < Newest().Time)
        {
            return null;
        }
        HistoryBufferTimeContainerNonSeq<T> slot = _head > 0 && time == Newest().Time ? Newest() : _slots[_head++ % Capacity];
        slot.Time = time;
        slot.Data.Reset();
        return slot.Data;
    }

    /// <summary>
    /// Finds the samples around time: last is the newest at or before it, next the oldest after
    /// it. Either is null past that end of the buffer. True when both are found.
    /// </summary>
    public bool FindTime(double time, out HistoryBufferTimeContainerNonSeq<T> next, out HistoryBufferTimeContainerNonSeq<T> last)
    {
        next = null;
        last = null;
        int count = _head < Capacity ? _head : Capacity;
        for (int i = 1; i <= count; i++)
        {
            HistoryBufferTimeContainerNonSeq<T> slot = _slots[(_head - i) % Capacity];
            if (slot.Time <= time)
            {
                last = slot;
                break;
            }
            next = slot;
        }
        return next != null && last != null;
    }

    private HistoryBufferTimeContainerNonSeq<T> Newest()
    {
        return _slots[(_head - 1) % Capacity];
    }
}
