/*
 * Event data for progress reporting: a message, a percentage and a sample count, all starting at
 * empty or zero, with no range check on Percent.
 */
using System;

namespace DiverOffice.BL
{
    public class ProcessEventArgs : EventArgs
    {
        private int percent;

        public ProcessEventArgs()
        {
            percent = 0;
            SamplesTaken = 0;
            Message="";
        }

        public String Message { get; set; }

        public int Percent
        {
            get { return percent; }
            set { percent = value; }
        }

        public int SamplesTaken { get; set; }
    }
}
