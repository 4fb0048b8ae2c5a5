namespace EvreVex;

using System;

/// <summary>
/// ID generator that can produce difference types and sequences of IDs per type.
/// </summary>
public class IdAllocator
{
    /// <summary>
    /// Feedback constants for the shift-and-xor step in NextScrambledId, one per ID width.
    /// </summary>
    private const ulong primitivePoly64 = 0xD6C9E91ACA649ADCU;
    private const long primitivePoly63 = 0x400000000000877A;
    private const uint primitivePoly32 = 0xC4023E25;
    private const int primitivePoly31 = 0x40001071;

    // Ensure  that we don't get stuck in a loop that never reaches 1 by starting at
    // a number that we will never pass through when traversing the cycle
    private const ulong seed = 259971876;

    private readonly Lock lockObject = new();

    /// <summary>
    /// Every generator below shares this one counter, so sequential, scrambled and tick-based calls
    /// all continue from a common state.
    /// </summary>
    private ulong nextId;

    // ulong is unsigned so no conversion needed
    private ulong NextSequentialId(ulong mask)
    {
        lock (lockObject)
        {
            // The check comes before the increment, so the largest ID returned is mask itself; the
            // first call returns 1. A counter already past mask, as another generator may leave
            // it, overflows too.
            if (nextId >= mask)
            {
                throw new InvalidOperationException("Overflow of ID");
            }

            return ++nextId;
        }
    }

    private ulong NextScrambledId(ulong primPoly)
    {
        lock (lockObject)
        {
            // A zero state would stay zero under the shift, so it is replaced by the seed.
            if (nextId == 0)
            {
                nextId = seed;
            }

            // The even seed 259971876 steps to 129985938; odd states also xor in primPoly.
            if ((nextId & 1) != 0)
            {
                nextId = (nextId >> 1) ^ primPoly;
            }
            else
            {
                nextId = (nextId >> 1);
            }

            // Returning to the seed means the whole cycle has been handed out.
            if (nextId == seed)
            {
                throw new InvalidOperationException("Overflow of scrambled ID");
            }

            return nextId;
        }
    }

    public ulong NextUlongId()
    {
        return NextSequentialId(ulong.MaxValue);
    }

    public ulong NextScrambledUlongId()
    {
        return NextScrambledId(primitivePoly64);
    }

    public long NextLongId()
    {
        return (long)NextSequentialId(long.MaxValue);
    }

    public long NextScrambledLongId()
    {
        return (long)NextScrambledId(primitivePoly63);
    }

    public uint NextUintId()
    {
        return (uint)NextSequentialId(uint.MaxValue);
    }

    public uint NextScrambledUintId()
    {
        return (uint)NextScrambledId(primitivePoly32);
    }

    public int NextIntId()
    {
        return (int)NextSequentialId(int.MaxValue);
    }

    public int NextScrambledIntId()
    {
        return (int)NextScrambledId(primitivePoly31);
    }

    public long TickBasedId()
    {
        // use tick-based ID and add a unique ID to make collision extremely unlikely
        ulong newId = (ulong)(DateTime.UtcNow.Ticks);
        lock (lockObject)
        {
            // handle case when pinning increment value is below millisecond increment value
            nextId = Math.Max(nextId + 1, newId);
            if (nextId > long.MaxValue)
            {
                throw new InvalidOperationException("Overflow of tick-based ID");
            }

            return (long)nextId;
        }
    }
}
