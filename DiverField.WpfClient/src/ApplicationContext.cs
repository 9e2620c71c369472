using System;
using DiverField.Core.Domain;
using DiverField.WpfClient.ViewModels;

namespace DiverField.WpfClient
{
    /// <summary>
    ///     State the screens share during one run: settings and projects from the database, the chosen project,
    ///     its monitoring points, the point being worked on and the last barometric pressure read.
    /// </summary>
    public class ApplicationContext
    {
        public ApplicationSettings Settings { get; set; }

        public Project[] Projects { get; set; }

        public Project CurrentProject { get; set; }

        public LocationViewModel[] Locations { get; set; }

        public LocationViewModel CurrentLocation { get; set; }

        public double? CurrentBarometricPressure { get; set; }

        public DateTime? CurrentBarometricPressureTime { get; set; }
    }
}
