/*
 * Holds the unit chosen for each measurement category as settable properties, all null until
 * assigned; Dispose calls Dispose on each unit that is set.
 */
using System;

namespace DiverOffice.BL
{
    /// <summary>
    /// This class represents the acquisition units selections
    /// </summary>
    public class ApplicationUnitSelections : IDisposable
    {
        /// <summary>
        /// The null-conditional calls let a partly filled selection be disposed without throwing,
        /// for example one where some lookups returned null. The properties keep their values
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            LengthUnit?.Dispose();
            DiverPressureUnit?.Dispose();
            TemperatureUnit?.Dispose();
            ConductivityUnit?.Dispose();
            FlowmanUnit?.Dispose();
            AltitudeUnit?.Dispose();
            LatitudeUnit?.Dispose();
            GravityUnit?.Dispose();
            DensityUnit?.Dispose();
            TDSUnit?.Dispose();
        }

        public ApplicationUnitSelections()
        {
        }

        public ApplicationUnit LengthUnit { get; set; }
        public ApplicationUnit DiverPressureUnit { get; set; }
        public ApplicationUnit TemperatureUnit { get; set; }
        public ApplicationUnit ConductivityUnit { get; set; }
        public ApplicationUnit FlowmanUnit { get; set; }
        public ApplicationUnit AltitudeUnit { get; set; }
        public ApplicationUnit LatitudeUnit { get; set; }
        public ApplicationUnit GravityUnit { get; set; }
        public ApplicationUnit DensityUnit { get; set; }
        public ApplicationUnit TDSUnit { get; set; }
    }
}
