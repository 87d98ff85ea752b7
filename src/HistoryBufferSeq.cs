/// <summary>
/// One slot of a HistoryBufferSeq: the sequence number it was written for and its data.
/// </summary>
public class HistoryBufferTimeContainerSeq<T> where T : class, new()
{
    public int Time;
    public T Data = new T();
}

/// <summary>
/// Ring buffer keyed by an increasing sequence number (a counter or an entity tick). Slots are
/// allocated once and written in place; a number overwrites the slot of the number Capacity
/// before it.
/// </summary>
public class HistoryBufferSeq<T> where T : class, new()
{
    private const int Capacity = 64;
    private readonly HistoryBufferTimeContainerSeq<T>[] _slots = new HistoryBufferTimeContainerSeq<T>[Capacity];

    public HistoryBufferSeq()
    {
        for (int i = 0; i < Capacity; i++)
        {
            _slots[i] = new HistoryBufferTimeContainerSeq<T>();
        }
        Clear();
    }

    public void Clear()
    {
        for (int i = 0; i < Capacity; i++)
        {
            _slots[i].Time = int.MinValue;
        }
    }

    /// <summary>
    /// The slot for this number, marked as holding it; the caller writes its Data.
    /// </summary>
    public HistoryBufferTimeContainerSeq<T> GetForSave(int time)
    {
        HistoryBufferTimeContainerSeq<T> slot = _slots[(time % Capacity + Capacity) % Capacity];
        slot.Time = time;
        return slot;
    }

    /// <summary>
    /// The data written for this number. When it is not (or no longer) held, null, or with
    /// orOlder the newest data written for an earlier number.
    /// </summary>
    public T GetTime(int time, bool orOlder)
    {
        HistoryBufferTimeContainerSeq<T> exact = _slots[(time % Capacity + Capacity) % Capacity];
        if (exact.Time == time)
        {
            return exact.Data;
        }
        if (!orOlder)
        {
            return null;
        }
        HistoryBufferTimeContainerSeq<T> best = null;
        foreach (HistoryBufferTimeContainerSeq<T> slot in _slots)
        {
            if (slot.Time != int.MinValue && slot.Time < time && (best == null || slot.Time > best.Time))
            {
                best = slot;
            }
        }
        return best == null ? null : best.Data;
    }
}
