/*
 * Scales a TimeSpan by an integer factor through its ticks, and gives the ratio of two TimeSpans
 * as a float, e.g. 90 minutes over 30 minutes is 3.
 */
using System;

namespace ALTALIX.Diver.Utilities
{
    public static class TimeSpanExtensions
    {
        public static TimeSpan MultiplyBy(this TimeSpan lhs, byte multiplier)
        {
            return TimeSpan.FromTicks(lhs.Ticks * multiplier);
        }

        public static TimeSpan MultiplyBy(this TimeSpan lhs, ushort multiplier)
        {
            return TimeSpan.FromTicks(lhs.Ticks * multiplier);
        }

        public static TimeSpan MultiplyBy(this TimeSpan lhs, int multiplier)
        {
            return TimeSpan.FromTicks(lhs.Ticks * multiplier);
        }

        /// <summary>
        /// A zero rhs doesn't throw; float division yields infinity or NaN.
        /// </summary>
        public static float DivideBy(this TimeSpan lhs, TimeSpan rhs)
        {
            return (float)lhs.Ticks / (float)rhs.Ticks;
        }
    }
}
