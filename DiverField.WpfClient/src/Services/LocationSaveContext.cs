/*
 * Holds the values gathered for saving one location, bound to a LocationViewModel. Only the view
 * model is fixed at construction; every other member is a settable property with no logic.
 * Nullable members stay null until assigned, so a null marks a value that was not supplied.
 */
using DiverField.Core.Domain;
using DiverField.WpfClient.ViewModels;
using System;

namespace DiverField.WpfClient.Services
{
    public class LocationSaveContext
    {
        /// <summary>
        /// The view model is fixed for the lifetime of the context, because Model has no setter.
        /// </summary>
        public LocationSaveContext(LocationViewModel model)
        {
            Model = model;
        }

        public LocationViewModel Model { get; }

        public double? CableLength { get; set; }
        public bool? CompareDiverToBarometricPressure { get; set; }
        public double? DiverPressure { get; set; }
        public double? ManualMeasurementValue { get; set; }
        public double? BarometricPressure { get; set; }
        public string LengthUnit { get; set; }
        public DateTime? ManualMeasurementTime { get; set; }
        /// <summary>
        /// ProjectTime is not nullable, so when it is never assigned it holds default(DateTime).
        /// </summary>
        public DateTime ProjectTime { get; set; }
        public DateTime? DiverPressureTime { get; set; }
        public DateTime? BarometricPressureTime { get; set; }
        public string TimeDifference { get; set; }
        public string SerialNumber { get; set; }
        public string ProcessingError { get; set; }
        public string PressureUnit { get; set; }
        public string ActualPressureUnit { get; set; }
        public string ActualBarometricPressureUnit { get; set; }
        public string DatFileName { get; set; }
        /// <summary>
        /// Raw bytes and the parsed DataSeries are held side by side; nothing here keeps them in
        /// step.
        /// </summary>
        public byte[] RawDiverData { get; set; }
        public DataSeries DataSeries { get; set; }
        public int? TypeId { get; set; }
        public decimal? MaxProjectTimeAndDiverTimeDifference { get; set; }
        public string Instructions { get; set; }
        public string Notes { get; set; }
        public int? SequenceNumber { get; set; }
        public string FieldSampleRate { get; set; }
        public string FieldActionDiver { get; set; }
        public bool? ActionDiverCompleted { get; set; }
        public string FieldActionDiverStatus { get; set; }
    }
}
