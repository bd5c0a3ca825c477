// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries): the length of each interval.
using System;

namespace Valmebex.Logger.DeltaSeries
{
    /// <summary>
    /// Converts intervals to their length.
    /// </summary>
    public static class TimeIntervalClass
    {
        /// <summary>
        /// Gets the length of an interval; zero for one that is not a period (none, off, manual, unavailable).
        /// The "one per minute at N seconds" intervals are one minute long.
        /// </summary>
        public static TimeSpan ToTimeSpan(this TimeInterval interval)
        {
            switch (interval)
            {
                case TimeInterval.OnePerEverySecond: return TimeSpan.FromSeconds(1);
                case TimeInterval.OnePerEvery2Seconds: return TimeSpan.FromSeconds(2);
                case TimeInterval.OnePerEvery5Seconds: return TimeSpan.FromSeconds(5);
                case TimeInterval.OnePerEvery7Seconds: return TimeSpan.FromSeconds(7);
                case TimeInterval.OnePerEvery10Seconds: return TimeSpan.FromSeconds(10);
                case TimeInterval.OnePerEvery15Seconds: return TimeSpan.FromSeconds(15);
                case TimeInterval.OnePerEvery20Seconds: return TimeSpan.FromSeconds(20);
                case TimeInterval.OnePerEvery25Seconds: return TimeSpan.FromSeconds(25);
                case TimeInterval.OnePerEvery30Seconds:
                case TimeInterval.ThierySeconds: return TimeSpan.FromSeconds(30);
                case TimeInterval.OnePerEvery40Seconds: return TimeSpan.FromSeconds(40);
                case TimeInterval.OnePerEvery50Seconds: return TimeSpan.FromSeconds(50);
                case TimeInterval.Interval15: return TimeSpan.FromMinutes(15);
                case TimeInterval.Min20: return TimeSpan.FromMinutes(20);
                case TimeInterval.Hour1: return TimeSpan.FromHours(1);
                case TimeInterval.NineHours: return TimeSpan.FromHours(9);
                case TimeInterval.TwelveHours: return TimeSpan.FromHours(12);
                case TimeInterval.ThirteenHours: return TimeSpan.FromHours(13);
                case TimeInterval.FourteenHours: return TimeSpan.FromHours(14);
                case TimeInterval.SixteenHours: return TimeSpan.FromHours(16);
                case TimeInterval.SeventeenHours: return TimeSpan.FromHours(17);
                case TimeInterval.EighteenHours: return TimeSpan.FromHours(18);
                case TimeInterval.NineteenHours: return TimeSpan.FromHours(19);
                case TimeInterval.TwentyOneHours: return TimeSpan.FromHours(21);
                case TimeInterval.TwentyTwoHours: return TimeSpan.FromHours(22);
                case TimeInterval.TwentyThreeHours: return TimeSpan.FromHours(23);
                case TimeInterval.Daily: return TimeSpan.FromDays(1);
                default:
                    return interval >= TimeInterval.OnePerEvery1 && interval <= TimeInterval.OnePerMinute55Secs
                        ? TimeSpan.FromMinutes(1) : TimeSpan.Zero;
            }
        }
    }
}
