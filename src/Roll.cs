using System.Diagnostics.CodeAnalysis;
using System;
using System.Collections.Generic;

/// <summary>
/// Shared random helper: every draw goes through one static Random seeded from the clock, and roll
/// and Next both take syncLock, because Random is not thread-safe.
/// </summary>
public static class Roll
{
    public static Random r = new Random((int)DateTime.Now.Ticks);
    private static readonly object syncLock = new object();
    public  static int roll(int from,int to)

    {
        lock (syncLock)
        { // synchronize
            return r.Next(from, to);
        }
    }
    public static bool Y
    {
        get
        {
            return Roll.roll(0, 2) == 1;
        }
    }

    public static string oneOf(params string[] s)
    {
        return s[Roll.roll(0, s.Length)]+" ";
    }

    public static T oneOf<T>(List<T> s)
    {
        return s[Roll.Next(0, s.Count)];
    }

    public static int RollFunction(int RollTimes, int RollNumbers)
    {
        int AggregatedRollResult = 0;
        for (int i = 0; i < RollTimes; i++)
        {
            // The upper bound is exclusive, hence the +1; RollFunction(2, 6) sums two values from
            // 1 to 6, giving 2 to 12.
            AggregatedRollResult += roll(1, RollNumbers + 1);
        }
        return AggregatedRollResult;
    }
    public static int Next(int s, int f)
    {
        lock (syncLock )
        { // synchronize
            return r.Next(s, f);
        }
    }
}
