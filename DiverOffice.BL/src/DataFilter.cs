using System;

namespace DiverOffice.BL
{
	/// <summary>
	/// Filter settings for selecting datapoints.
	/// </summary>
	public class DataFilter
	{
        // Default start DateTime Tag
        static DateTime DEFAULTSTARTDATETIME = new DateTime(1990, 1, 1, 0, 0, 0);
        // Default end DateTime Tag
        static DateTime DEFAULTENDDATETIME { get { return DateTime.Now; } }

        // Fields.
        private bool m_unfit;
		private bool m_barometric;
		private bool m_suitableForHub;
        private bool m_unCompensated = true;
        private bool m_compensated = true;
        private bool m_partlyCompensated = true;
        private bool m_regularLocation = true;
        private bool m_baroLocation = true;
        private DateTime m_startDate = DEFAULTSTARTDATETIME;
        private DateTime m_startTime = DEFAULTSTARTDATETIME;
        private DateTime m_endDate = DEFAULTENDDATETIME;
        private DateTime m_endTime = DEFAULTENDDATETIME;

        /// <summary>
        /// Uncompensated datapoints to be selected.
        /// </summary>
        public bool UnCompensated
        {
            get { return m_unCompensated; }
            set { m_unCompensated = value; }
        }
        /// <summary>
        /// Compensated datapoints to be selected.
        /// </summary>
        public bool Compensated
        {
            get { return m_compensated; }
            set { m_compensated = value; }
        }
        /// <summary>
        /// Partly compensated datapoints to be selected.
        /// </summary>
        public bool PartlyCompensated
        {
            get { return m_partlyCompensated; }
            set { m_partlyCompensated = value; }
        }
		/// <summary>
		/// Unfit datapoints to be selected.
		/// </summary>
		public bool Unfit
		{
			get { return m_unfit; }
			set { m_unfit = value; }
		}
		/// <summary>
		/// Barometric datapoints to be selected.
		/// </summary>
		public bool Barometric
		{
			get { return m_barometric; }
			set { m_barometric = value; }
		}
		/// <summary>
		/// Suitable for barometric compensation datapoints to be selected.
		/// </summary>
		public bool SuitableForHub
		{
			get { return m_suitableForHub; }
			set { m_suitableForHub = value; }
		}

        /// <summary>
        /// Regular location
        /// </summary>
        public bool RegularLocation
        {
            get { return m_regularLocation; }
            set { m_regularLocation = value; }
        }

        /// <summary>
        /// Reference location (formerly knwon as the Baro location)
        /// </summary>
        public bool BaroLocation
        {
            get { return m_baroLocation; }
            set { m_baroLocation = value; }
        }

        /// <summary>
        /// Get or set the start time.
        /// </summary>
        public DateTime StartTime
        {
            get { return m_startTime; }
            set { m_startTime = value; }
        }

        /// <summary>
        /// Get or set the end time.
        /// </summary>
        public DateTime EndTime
        {
            get { return m_endTime; }
            set { m_endTime = value; }
        }

        /// <summary>
        /// Get ot set the start date.
        /// </summary>
        public DateTime StartDate
        {
            get { return m_startDate; }
            set { m_startDate = value; }
        }

        /// <summary>
        /// Get or set the end date.
        /// </summary>
        public DateTime EndDate
        {
            get { return m_endDate; }
            set { m_endDate = value; }
        }

        /// <summary>
        /// Initializes all members that depend on time.
        /// </summary>
        public void InitialStartAndEndDateTime()
        {
            m_startDate = DEFAULTSTARTDATETIME;
            m_startTime = DEFAULTSTARTDATETIME;

            m_endDate = DateTime.Now.AddDays(1);
            m_endTime = DateTime.Now;
        }
    }
}
