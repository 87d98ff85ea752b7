using System;

/// <summary>
/// A point on the game clock in game seconds; day 0 starts at 0.
/// </summary>
public struct GameTime
{
    private const double SecondsPerDay = 24 * 60 * 60;

    private readonly double _seconds;

    public GameTime(double seconds)
    {
        _seconds = seconds;
    }

    public static GameTime operator +(GameTime a, GameTime b)
    {
        return new GameTime(a._seconds + b._seconds);
    }

    /// <summary>
    /// Fraction of the current day, 0 at midnight and 0.5 at noon.
    /// </summary>
    public float DayPercentage
    {
        get { return (float)(SecondOfDay / SecondsPerDay); }
    }

    private double SecondOfDay
    {
        get
        {
            double second = _seconds % SecondsPerDay;
            return second < 0 ? second + SecondsPerDay : second;
        }
    }

    public override string ToString()
    {
        var time = TimeSpan.FromSeconds(Math.Floor(SecondOfDay));
        return string.Format("Day {0} {1:00}:{2:00}:{3:00}", (long)Math.Floor(_seconds / SecondsPerDay), time.Hours, time.Minutes, time.Seconds);
    }
}
