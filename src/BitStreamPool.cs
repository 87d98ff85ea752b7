/*
 * Recycles BitStreamPooled objects through one free stack, for two kinds of lease. Take pops a
 * stream or creates one and indexes it by its uLink stream in _byStream, so Release can also be
 * reached with a raw BitStream; Return removes that index entry, clears the stream and pushes it
 * back. Buffered leases stay in _leased until an explicit Release, and frame leases stay in
 * _frameLeases until EndFrame runs. DumpStreamLeaks reports what is still out.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// Hands out BitStreamPooled: long-term streams for buffered RPCs, counted per tag until released,
/// and frame leases for everything else, all reclaimed by EndFrame.
/// </summary>
public class BitStreamPool
{
    private readonly Stack<BitStreamPooled> _free = new Stack<BitStreamPooled>();
    private readonly List<BitStreamPooled> _frameLeases = new List<BitStreamPooled>();
    /// <summary>
    /// A set, so a second Release of the same stream finds nothing to remove and does not push it
    /// onto the free stack twice.
    /// </summary>
    private readonly HashSet<BitStreamPooled> _leased = new HashSet<BitStreamPooled>();
    /// <summary>
    /// Lets the uLink overload of Release find the wrapper; an entry exists only while its stream
    /// is leased.
    /// </summary>
    private readonly Dictionary<uLink.BitStream, BitStreamPooled> _byStream = new Dictionary<uLink.BitStream, BitStreamPooled>();

    public BitStreamPooled GetStream()
    {
        // A request with no arguments counts as buffered, so it holds its stream until released,
        // with tag 0.
        return GetStream(true, 0);
    }

    public BitStreamPooled GetStream(bool buffered)
    {
        return GetStream(buffered, 0);
    }

    /// <summary>
    /// Only buffered sends need a long-term stream; the rest get a frame lease.
    /// </summary>
    public BitStreamPooled GetStream(bool buffered, int tag)
    {
        if (!buffered)
        {
            return GetFrameLease();
        }
        BitStreamPooled stream = Take(false);
        // The tag is what DumpStreamLeaks groups outstanding streams by.
        stream.Tag = tag;
        _leased.Add(stream);
        return stream;
    }

    public BitStreamPooled GetFrameLease()
    {
        BitStreamPooled stream = Take(true);
        _frameLeases.Add(stream);
        return stream;
    }

    public void EndFrame()
    {
        for (int i = 0; i < _frameLeases.Count; i++)
        {
            Return(_frameLeases[i]);
        }
        // Return does not touch this list, so it is cleared after the loop, and each frame lease
        // goes back to the free stack exactly once.
        _frameLeases.Clear();
    }

    /// <summary>
    /// Frame leases, unknown and already released streams are ignored.
    /// </summary>
    public void Release(BitStreamPooled stream)
    {
        // Frame leases are never added to _leased, so only buffered streams get past the Remove
        // test.
        if (stream != null && !stream.FrameLease && _leased.Remove(stream))
        {
            Return(stream);
        }
    }

    public void Release(uLink.BitStream stream)
    {
        BitStreamPooled pooled;
        if (stream != null && _byStream.TryGetValue(stream, out pooled))
        {
            Release(pooled);
        }
    }

    public void DumpStreamLeaks(StringBuilder builder)
    {
        foreach (IGrouping<int, BitStreamPooled> group in _leased.GroupBy(x => x.Tag).OrderBy(x => x.Key))
        {
            // Produces lines such as "Tag 3 : 2", one per tag, in ascending tag order.
            builder.AppendLine("\tTag " + group.Key + " : " + group.Count());
        }
        builder.AppendLine("\tFrame leases : " + _frameLeases.Count);
        builder.AppendLine("\tFree : " + _free.Count);
    }

    private BitStreamPooled Take(bool frameLease)
    {
        // A reused stream has its FrameLease value from its previous lease overwritten here.
        BitStreamPooled stream = _free.Count > 0 ? _free.Pop() : new BitStreamPooled();
        stream.FrameLease = frameLease;
        _byStream[stream.Stream] = stream;
        return stream;
    }

    private void Return(BitStreamPooled stream)
    {
        _byStream.Remove(stream.Stream);
        stream.Clear();
        _free.Push(stream);
    }
}
