/*
 * Holds the set of licensed feature options and the validity check for one application's license.
 * Each option is a boolean whose XML element name fixes how it is stored in a license file, and
 * whose other attributes control how it is labelled and grouped in a display. The constructor sets
 * the application name. DoExtraValidation later compares the license's UID against one generated
 * from that name. The outcome depends on the license type read from the base class.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Draretor.DiverOffice.License.Core;

namespace Draretor.DiverOffice.License
{
    /// <summary>
    /// Extends LicenseEntity, from which Type, UID and AppName come; only the option flags and the
    /// type-specific check are added here.
    /// </summary>
    public class DraretorLicense : LicenseEntity
    {
        /// <summary>
        /// Each option follows the same pattern. XmlElement names the stored element, DisplayName
        /// and Category label and group it for property views, and ShowInLicenseInfo lists it in
        /// license info formatted as Yes. A flag absent from a loaded file stays at the bool
        /// default of false, since nothing here sets it.
        /// </summary>
        [XmlElement("EnableDI8xx-s"), DisplayName("Enable TD-Diver Special (DI8xx-s)")]
        [Category("License Options"), ShowInLicenseInfo(true, "Enable TD-Diver Special (DI8xx-s)", ShowInLicenseInfoAttribute.FormatType.Yes)]
        public bool EnableDI8xxSpecial
        { get; set; }

        /// <summary>
        /// This and the next two sample-method flags are separate switches; nothing in this class
        /// requires EnableDI8xxSpecial to be on for them to be set.
        /// </summary>
        [XmlElement("EnableAveragingSampleMethodForDI8xx"), DisplayName("Averaging Sample Method for TD-Diver (DI8xx-s)")]
        [Category("License Options"), ShowInLicenseInfo(true, "Averaging Sample Method for TD-Diver (DI8xx-s)", ShowInLicenseInfoAttribute.FormatType.Yes)]
        public bool EnableAveragingSampleMethodForDI8xx
        { get; set; }

        [XmlElement("EnableEventBasedSampleMethodForDI8xx"), DisplayName("Event Based Sample Method for TD-Diver (DI8xx-s)")]
        [Category("License Options"), ShowInLicenseInfo(true, "Event Based Sample Method for TD-Diver (DI8xx-s)", ShowInLicenseInfoAttribute.FormatType.Yes)]
        public bool EnableEventBasedSampleMethodForDI8xx
        { get; set; }

        [XmlElement("EnablePumpingTestSampleMethodForDI8xx"), DisplayName("Pumping Test Sample Method for TD-Diver (DI8xx-s)")]
        [Category("License Options"), ShowInLicenseInfo(true, "Pumping Test Sample Method for TD-Diver (DI8xx-s)", ShowInLicenseInfoAttribute.FormatType.Yes)]
        public bool EnablePumpingTestSampleMethodForDI8xx
        { get; set; }

        [XmlElement("EnableUserSelectableManualMeasurementForBaroComp"), DisplayName("User Selectable Manual Measurement for Barometric Compensation")]
        [Category("License Options"), ShowInLicenseInfo(true, "User Selectable Manual Measurement for Barometric Compensation", ShowInLicenseInfoAttribute.FormatType.Yes)]
        public bool EnableUserSelectableManualMeasurementForBaroComp
        { get; set; }

        [XmlElement("EnableExportDiverSettings"), DisplayName("Export Diver settings to CSV file")]
        [Category("License Options"), ShowInLicenseInfo(true, "Export Diver settings to CSV file", ShowInLicenseInfoAttribute.FormatType.Yes)]
        public bool EnableExportDiverSettings
        { get; set; }
   
        [XmlElement("EnableCustomWaterDensity"), DisplayName("Custom Water Density")]
        [Category("License Options"), ShowInLicenseInfo(true, "Custom Water Density", ShowInLicenseInfoAttribute.FormatType.Yes)]
        public bool EnableCustomWaterDensity
        { get; set; }

        [XmlElement("EnableSetDefaultBarometricCompensationOptions"), DisplayName("Set Default Barometric Compensation Options")]
        [Category("License Options"), ShowInLicenseInfo(true, "Set Default Barometric Compensation Options", ShowInLicenseInfoAttribute.FormatType.Yes)]
        public bool EnableSetDefaultBarometricCompensationOptions
        { get; set; }
   
        [XmlElement("EnableDataDownloadBaudRateSelection"), DisplayName("Set Maximum Baud Rate for Data Download")]
        [Category("License Options"), ShowInLicenseInfo(true, "Set Maximum Baud Rate for Data Download", ShowInLicenseInfoAttribute.FormatType.Yes)]
        public bool EnableDataDownloadBaudRateSelection
        { get; set; }

        /// <summary>
        /// The stored element name is spelled differently from the property name. XmlSerializer
        /// matches only the element name, so renaming it would leave this flag unread, and false,
        /// for files written under the current spelling.
        /// </summary>
        [XmlElement("EnablMultiProgramOption"), DisplayName("Multi-Program Option")]
        [Category("License Options"), ShowInLicenseInfo(true, "Multi-Program Option", ShowInLicenseInfoAttribute.FormatType.Yes)]
        public bool EnableMultiProgramOption
        { get; set; }

        [XmlElement("EnableNonCorruptDownloadOption"), DisplayName("Non-Corrupt Data Download Option")]
        [Category("License Options"), ShowInLicenseInfo(true, "Non-Corrupt Data Download Option", ShowInLicenseInfoAttribute.FormatType.Yes)]
        public bool EnableNonCorruptDownloadOption
        { get; set; }

        [XmlElement("EnableCalibrationCertificateOption"), DisplayName("Calibration Certificate Option")]
        [Category("License Options"), ShowInLicenseInfo(true, "Calibration Certificate Option", ShowInLicenseInfoAttribute.FormatType.Yes)]
        public bool EnableCalibrationCertificateOption
        { get; set; }

        [XmlElement("EnableDiagnosticDataDownloadOption"), DisplayName("Download Diagnostic Data Option")]
        [Category("License Options"), ShowInLicenseInfo(true, "Diagnostic Data Download Option", ShowInLicenseInfoAttribute.FormatType.Yes)]
        public bool EnableDiagnosticDataDownloadOption
        { get; set; }

        [XmlElement("EnableDeleteTimeSeriesRecordsOption"), DisplayName("Delete Time Series Records")]
        [Category("License Options"), ShowInLicenseInfo(true, "Delete Time Series Records", ShowInLicenseInfoAttribute.FormatType.Yes)]
        public bool EnableDeleteTimeSeriesRecordsOption
        { get; set; }

        [XmlElement("EnableRowNumbersInDataTable"), DisplayName("Show Row Numbers in Data Table")]
        [Category("License Options"), ShowInLicenseInfo(true, "Show Row Numbers in Data Table", ShowInLicenseInfoAttribute.FormatType.Yes)]
        public bool EnableRowNumbersInDataTable
        { get; set; }

        [XmlElement("EnableFirmwareUpdateForDiver"), DisplayName("Update Firmware of Diver")]
        [Category("License Options"), ShowInLicenseInfo(true, "Update Firmware of Diver", ShowInLicenseInfoAttribute.FormatType.Yes)]
        public bool EnableFirmwareUpdateForDiver
        { get; set; }

        [XmlElement("EnableDatFileExport"), DisplayName("Enable DAT file export")]
        [Category("License Options"), ShowInLicenseInfo(true, "Enable DAT file export", ShowInLicenseInfoAttribute.FormatType.Yes)]
        public bool EnableDatFileExport
        { get; set; }

        [XmlElement("EnableUidProgramming"), DisplayName("Program UID for Diver-Link")]
        [Category("License Options"), ShowInLicenseInfo(true, "Program UID for Diver-Link", ShowInLicenseInfoAttribute.FormatType.Yes)]
        public bool EnableUidProgramming
        { get; set; }

        /// <summary>
        /// Again the property name and the element name differ; files carry
        /// EnableDiverHubDataUpload, and code reads EnableDiverHubUpload.
        /// </summary>
        [XmlElement("EnableDiverHubDataUpload"), DisplayName("Enable Diver-HUB DAT file upload")]
        [Category("License Options"), ShowInLicenseInfo(true, "Enable Diver-HUB DAT file upload", ShowInLicenseInfoAttribute.FormatType.Yes)]
        public bool EnableDiverHubUpload
        { get; set; }

        /// <summary>
        /// Runs the base constructor first, so the AppName assignment below overrides anything the
        /// base sets for it.
        /// </summary>
        public DraretorLicense() : base()
        {
            // The commercial check below generates the expected UID from this name, so changing it
            // changes which license files validate.
            this.AppName = "Diver-Office";
        }

        /// <summary>
        /// Maps the license type to a status. Commercial licenses pass only on a UID match,
        /// time-demo licenses pass outright, and every other type is rejected.
        /// </summary>
        public override LicenseStatus DoExtraValidation()
        {
            LicenseStatus status = LicenseStatus.TamperedOrWrongLicesneFile;
            switch (this.Type) 
            {
                case LicenseTypes.Commerical:
                    // The stored UID must equal the value LicenseHandler generates from AppName.
                    // For a commercial license with AppName "Diver-Office", any other UID yields
                    // WrongLicenseFile.
                    if (this.UID == LicenseHandler.GenerateUID(this.AppName))
                    {
                        status = LicenseStatus.LicenseVaild;
                    }
                    else
                    {
                        status = LicenseStatus.WrongLicenseFile;
                    }
                    break;

                // A time-demo license is accepted without comparing the UID at all.
                case LicenseTypes.TimeDemo:
                    status = LicenseStatus.LicenseVaild;
                    break;

                // Any type other than the two handled above, including values added to
                // LicenseTypes later, is treated as a wrong license file.
                default:
                    status = LicenseStatus.WrongLicenseFile;
                    break;
            }

            // Every branch of the switch assigns a status before this return, so the result always
            // comes from the type-specific branch taken.
            return status;
        }
    }
}
