/*
 * Holds a wake-up start time and the interval between wake-ups.
 */
using System;

namespace DiverOffice.BL
{
    public class WakeupParameters
    {
        public DateTime StartTime { get; set; }
        public TimeSpan Interval { get; set; }
    }
}
