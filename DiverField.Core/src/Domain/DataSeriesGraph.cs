/*
 * An in-memory chart view of a DataSeries. It copies its timing and sampling fields and adds the
 * application's pressure, temperature and conductivity units as text. It groups the points per
 * parameter in ParameterGraph entries. It has no mapping attributes and is never stored.
 */
using System;
using System.Collections.Generic;

namespace DiverField.Core.Domain
{
    public class DataSeriesGraph
    {
        public int Id { get; set; }

        public int LocationId { get; set; }

        public DateTime DownloadTime { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public string SampleMode { get; set; }

        public string SampleRate { get; set; }

        public int SampleRateValue { get; set; }

        public string SampleRateUnit { get; set; }

        public int Altitude { get; set; }

        public string AltitudeUnit { get; set; }

        public string ApplicationPressureUnit { get; set; }

        public string ApplicationTemperatureUnit { get; set; }

        public string ApplicationConductivityUnit { get; set; }

        public IList<ParameterGraph> Parameters { get; set; }
    }
}
