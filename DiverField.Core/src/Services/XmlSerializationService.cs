/*
 * Writes a project and its monitoring points to an XML file for export. Serialize builds the whole
 * tree in memory on a thread-pool task. For each location it reads the latest manual measurement,
 * the real-time data points tied to it, the cable length, the notes and the field action. It
 * converts lengths and pressures into the export units named in ApplicationSettings, and computes
 * a level difference and a clock difference inline while the elements are built. The file is
 * written only once the tree is complete, so callers simply await Serialize with the project, a
 * target path and the settings.
 */
using DiverField.Core.Domain;
using DiverField.Core.Extensions;
using DiverOffice.BL;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using ParameterType = DiverOffice.BL.ParameterType;
using Project = DiverField.Core.Domain.Project;

namespace DiverField.Core.Services
{
	/// <summary>
	/// Holds no fields, so one instance keeps no state between calls and can serve any number of
	/// exports. Every input arrives through the parameters of Serialize, and the only output is the
	/// file it writes.
	/// </summary>
	public class XmlSerializationService : ISerializationService<Project>
	{
		/// <summary>
		/// Emits one monitoring-point per location, in the order of Locations. A real-time point
		/// counts only if its ManualMeasurementId matches the last manual measurement's Id.
		/// barometric-pressure and diver-pressure then repeat once per matching point of that type,
		/// and vanish when there is none or the point list is null, because LINQ to XML skips null
		/// and empty content. Values that may be missing carry xsi:nil true or false and then have
		/// empty text. Timestamps use the sortable "s" pattern and numbers use "F3" with the
		/// invariant culture, so 2.5 is written as 2.500 on any machine.
		/// </summary>
		public async Task Serialize(Project serializationObject, string fileName, ApplicationSettings applicationSettings)
		{
			// Task.Run moves the synchronous tree building and file write off the caller's thread.
			// Awaiting it passes any exception thrown while converting units, building elements or
			// saving back to the caller. Path.Combine throws if ProjectFolder is null, which also
			// surfaces here.
			await Task.Run(() =>
			{
				// This namespace is declared on the root element as xmlns:xsi, so every nil
				// attribute serializes as xsi:nil. Without that declaration, LINQ to XML would
				// generate its own prefix for the attribute.
				XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";

				// Each baro point is paired with each diver pressure point, giving one value-delta
				// per pair. With CompareDiverToBarometricPressure false, delta = manual − (cable −
				// (diver − baro)) in the length export unit. For example, 2.000, 10.000, 12.500
				// and 10.300 give 2 − (10 − 2.2) = −5.800. When it is true, only diver − baro is
				// written and unit-delta appends "H2O". delta-time is diver time minus project
				// time: −1 day 02:03:04 gives "-1 02:03:04" because Days keeps the sign. A gap of
				// −00:05:30 needs the minus added by hand, since hh:mm:ss drops it.
				// action-completed reads n/a when the action is "None", otherwise lower-case true
				// or false.
				XDocument document = new XDocument
				(
					new XElement("project",
						new XAttribute("project-name", serializationObject.Name), new XAttribute(XNamespace.Xmlns + "xsi", xsi),
						serializationObject.Locations.Select(location =>
							new XElement("monitoring-point",
								new XElement("name", location.Name),
								new XElement("manual-measurement",
									new XElement("timestamp-mm", new XAttribute(xsi + "nil", location.LastManualMeasurement?.MeasurementValue == null), location?.LastManualMeasurement?.MeasurementValue == null ? null : location?.LastManualMeasurement?.DateTime?.ToString("s", CultureInfo.InvariantCulture)),
									new XElement("value-mm", new XAttribute(xsi + "nil", location.LastManualMeasurement?.MeasurementValue == null), location?.LastManualMeasurement?.MeasurementValue == null ? null : location?.LastManualMeasurement.MeasurementValue.GetConvertedUnit(location.LengthUnit, applicationSettings.LengthUnitExportName, ParameterType.DeviceDepth).Value.ToString("F3", CultureInfo.InvariantCulture)),
									new XElement("unit-mm", location.LastManualMeasurement?.MeasurementValue == null ? null : applicationSettings.LengthUnitExportName)
								),
								location?.LastManualMeasurement?.RealTimeDataPoints?.Where(realTimeDataPoint => realTimeDataPoint.ManualMeasurementId.Equals(location.LastManualMeasurement.Id)).Where(realTimeDataPoint => realTimeDataPoint.ParameterTypeId.Equals((int)ParameterType.BarometricPressure)).Select(realTimeDataPoint =>
									new XElement("barometric-pressure",
										new XElement("timestamp-bp", new XAttribute(xsi + "nil", realTimeDataPoint.ParameterValue == null), realTimeDataPoint?.ParameterValue == null ? null : realTimeDataPoint?.ParameterTime?.ToString("s", CultureInfo.InvariantCulture)),
										new XElement("value-bp", new XAttribute(xsi + "nil", realTimeDataPoint.ParameterValue == null), realTimeDataPoint?.ParameterValue == null ? null : realTimeDataPoint?.ParameterValue.GetConvertedUnit(realTimeDataPoint?.ParameterUnit, applicationSettings.PressureUnitExportName, ParameterType.Pressure).Value.ToString("F3", CultureInfo.InvariantCulture)),
										new XElement("unit-bp", realTimeDataPoint.ParameterValue == null ? null : applicationSettings.PressureUnitExportName + "H2O")
									)
								),
								new XElement("cable-length",
									new XElement("value-cl", new XAttribute(xsi + "nil", location.CableLength == null), location.CableLength == null ? null : location.CableLength.GetConvertedUnit(location.LengthUnit, applicationSettings.LengthUnitExportName, ParameterType.DeviceDepth).Value.ToString("F3", CultureInfo.InvariantCulture)),
									new XElement("unit-cl", location.CableLength == null ? null : applicationSettings.LengthUnitExportName)
								),
								location?.LastManualMeasurement?.RealTimeDataPoints?.Where(realTimeDataPoint => realTimeDataPoint.ManualMeasurementId.Equals(location.LastManualMeasurement.Id)).Where(realTimeDataPoint => realTimeDataPoint.ParameterTypeId.Equals((int)ParameterType.Pressure)).Select(realTimeDataPoint =>
									new XElement("diver-pressure",
										new XElement("timestamp-dp", new XAttribute(xsi + "nil", realTimeDataPoint.ParameterValue == null), realTimeDataPoint?.ParameterValue == null ? null : realTimeDataPoint?.ParameterTime?.ToString("s", CultureInfo.InvariantCulture)),
										new XElement("value-dp", new XAttribute(xsi + "nil", realTimeDataPoint.ParameterValue == null), realTimeDataPoint?.ParameterValue == null ? null : realTimeDataPoint?.ParameterValue.GetConvertedUnit(realTimeDataPoint?.ParameterUnit, applicationSettings.PressureUnitExportName, ParameterType.Pressure).Value.ToString("F3", CultureInfo.InvariantCulture)),
										new XElement("unit-dp", realTimeDataPoint.ParameterValue == null ? null : applicationSettings.PressureUnitExportName + "H2O")
									)
								),
								location?.LastManualMeasurement?.RealTimeDataPoints?.Where(realTimeDataPoint => realTimeDataPoint.ManualMeasurementId.Equals(location.LastManualMeasurement.Id)).Where(realTimeBaroDataPoint => realTimeBaroDataPoint.ParameterTypeId.Equals((int)ParameterType.BarometricPressure)).Select(realTimeBaroDataPoint =>
									new XElement("difference-between-diver-and-manual-measurement",
										location?.LastManualMeasurement?.RealTimeDataPoints?.Where(realTimeDataPoint => realTimeDataPoint.ManualMeasurementId.Equals(location.LastManualMeasurement.Id)).Where(realTimeDataPoint => realTimeDataPoint.ParameterTypeId.Equals((int)ParameterType.Pressure)).Select(realTimeDataPoint =>
											new XElement("value-delta", new XAttribute(xsi + "nil", location.CompareDiverToBarometricPressure == true ? realTimeDataPoint.ParameterValue == null || realTimeBaroDataPoint.ParameterValue == null : location.LastManualMeasurement.MeasurementValue == null || location.CableLength == null || realTimeDataPoint.ParameterValue == null || realTimeBaroDataPoint.ParameterValue == null),
												location.CompareDiverToBarometricPressure == false
												    ? location.LastManualMeasurement.MeasurementValue == null || location.CableLength == null || realTimeDataPoint.ParameterValue == null || realTimeBaroDataPoint.ParameterValue == null
												        ? null
												        : (
                                                            location.LastManualMeasurement.MeasurementValue.GetConvertedUnit(location?.LengthUnit, applicationSettings.LengthUnitExportName, ParameterType.DeviceDepth).Value -
                                                            (
                                                                location.CableLength.GetConvertedUnit(location.LengthUnit, applicationSettings.LengthUnitExportName, ParameterType.DeviceDepth).Value -
                                                                (
                                                                    realTimeDataPoint.ParameterValue.GetConvertedUnit(realTimeDataPoint.ParameterUnit, applicationSettings.LengthUnitExportName, ParameterType.Pressure).Value -
                                                                    realTimeBaroDataPoint.ParameterValue.GetConvertedUnit(realTimeBaroDataPoint.ParameterUnit, applicationSettings.LengthUnitExportName, ParameterType.Pressure).Value
                                                                )
                                                            )
                                                        ).ToString("F3", CultureInfo.InvariantCulture)
                                                    : realTimeDataPoint.ParameterValue == null || realTimeBaroDataPoint.ParameterValue == null
												        ? null
												        : (
                                                            realTimeDataPoint.ParameterValue.GetConvertedUnit(realTimeDataPoint.ParameterUnit, applicationSettings.LengthUnitExportName, ParameterType.Pressure).Value -
                                                            realTimeBaroDataPoint.ParameterValue.GetConvertedUnit(realTimeBaroDataPoint?.ParameterUnit, applicationSettings.LengthUnitExportName, ParameterType.Pressure).Value
                                                        ).ToString("F3", CultureInfo.InvariantCulture)
                                            )
										),
										new XElement("unit-delta", (location.CompareDiverToBarometricPressure == false && location.LastManualMeasurement.MeasurementValue != null && location.LastManualMeasurement.RealTimeDataPoints.FirstOrDefault(pressurePoint => pressurePoint.ManualMeasurementId.Equals(location.LastManualMeasurement.Id) && pressurePoint.ParameterTypeId.Equals((int)ParameterType.Pressure))?.ParameterValue != null && location.CableLength != null && realTimeBaroDataPoint.ParameterValue != null) ? applicationSettings.LengthUnitExportName : (location.CompareDiverToBarometricPressure == true && location.LastManualMeasurement.RealTimeDataPoints.FirstOrDefault(pressurePoint => pressurePoint.ManualMeasurementId.Equals(location.LastManualMeasurement.Id) && pressurePoint.ParameterTypeId.Equals((int)ParameterType.Pressure))?.ParameterValue != null && realTimeBaroDataPoint.ParameterValue != null) ? applicationSettings.LengthUnitExportName + "H2O" : null)
									)
								),
								location?.LastManualMeasurement?.RealTimeDataPoints?.Where(realTimeDataPoint => realTimeDataPoint.ManualMeasurementId.Equals(location.LastManualMeasurement.Id)).Where(realTimeDataPoint => realTimeDataPoint.ParameterTypeId.Equals((int)ParameterType.Pressure)).Select(realTimeDataPoint =>
									new XElement("time-difference-between-diver-and-project-time",
										new XElement("delta-time", realTimeDataPoint?.ParameterTime == null || location?.LastManualMeasurement?.RealTimeTime?.ProjectTime == null
											? null
											: Math.Abs(((TimeSpan)(realTimeDataPoint?.ParameterTime - location?.LastManualMeasurement?.RealTimeTime?.ProjectTime)).Days) > 0
											    ? string.Format("{0} {1}", ((TimeSpan)(realTimeDataPoint?.ParameterTime - location?.LastManualMeasurement?.RealTimeTime?.ProjectTime)).Days, ((TimeSpan)(realTimeDataPoint?.ParameterTime - location?.LastManualMeasurement?.RealTimeTime?.ProjectTime)).ToString("hh\\:mm\\:ss"))
											    : ((Math.Sign(((TimeSpan)(realTimeDataPoint?.ParameterTime - location?.LastManualMeasurement?.RealTimeTime?.ProjectTime)).TotalSeconds) == -1 ? "-" : "") + ((TimeSpan)(realTimeDataPoint?.ParameterTime - location?.LastManualMeasurement?.RealTimeTime?.ProjectTime)).ToString("hh\\:mm\\:ss"))
										)
									)
								),
								new XElement("dat-file-location",
									new XElement("path", Path.Combine(serializationObject?.ProjectFolder, "DAT")),
									new XElement("filename", location?.LastDataSeries?.DataFile?.DatFilename)
								),
								new XElement("field-notes", location.Notes),
								new XElement("baro-check", location.CompareDiverToBarometricPressure),
								new XElement("action", location.FieldActionDiver),
								new XElement("action-completed", location.FieldActionDiver == "None" ? "n/a" : location.ActionDiverCompleted.ToString().ToLower())
							)
						)
					)
				);

				// Save runs only after the whole tree has been built. An exception during building
				// therefore writes nothing and leaves any existing file at fileName untouched. On
				// success, XDocument.Save creates or overwrites that file in one step.
				document.Save(fileName);
			});
		}
	}
}
