using System.Collections.Generic;

namespace DiverOffice.BL
{
    public enum AxisID
    {
        TopLeft = 0,
        TopRight = 1,
        BottomLeft = 2,
        BottomRight = 3
    }

    public enum BarometricCompensationMethod
    {
        Unknown = -1,
        None = 0,
        WaterColumnAboveDiver = 1,
        WaterLevelWithRespectToVerticalReferenceDatumBasedOnCableLength = 2,
        WaterLevelWithRespectToVerticalReferenceDatumBasedOnManualMeasurement = 3,
        WaterLevelWithRespectToTopOfCasingBasedOnCableLength = 4,
        WaterLevelWithRespectToTopOfCasingBasedOnManualMeasurement = 5
    }

    public enum Baudrate
    {
        baud9k6 = 9600,
        baud19k2 = 19200,
        baud115k2 = 115200
    }

    public enum ButtonClicked
    {
        Diver = 0,
        DiverGate = 1,
        Data = 2,
        BaroComp = 3
    }

    public enum ChartAxis
    {
        Left = 0,
        Right = 1
    }

    public enum ChartTitleOrder
    {
        none = -1,
        monitoringPoint = 0,
        serialNumber = 1,
        timeInterval = 2
    }

    public enum ChartType
    {
        Line = 0,
        Bar = 1
    }

    public enum CompensationStatus
    {
        Uncompensated = 1,
        Compensated = 2,
        PartiallyCompensated = 3
    }

    public enum ConductivityRange
    {
        Thirty = 0,
        Eighty = 1,
        HundredTwenty = 2,
        ThreeHundred = 3
    }

    public enum ConductivityType
    {
        [StringValue("Conductivity")]
        Normal = 1,
        [StringValue("Spec.cond.")]
        Special = 2
    }

    public enum DataDownloadMethod
    {
        All = 0,
        New = 1,
        Backup = 2,
        NonCorrupt = 3
    }

    public enum DateFormat
    {
        DMY = 0,
        MDY = 1,
        YMD = 2
    }

    public delegate void DelegateProgressBar(EventArgsProgressBar eventArgsProgressBar);

    public enum DensityType
    {
        STANDARD = 0,
        CONSTANT = 1,
        TEMPERATURECORRECTED = 2
    }

    public enum DestinationMap
    {
        location = 0,
        field_sequence_number = 1,
        cablelength = 2,
        topofcasing = 3,
        field_action_diver = 4,
        field_sample_rate = 5,
        field_instructions = 6,
        maxdifferencemanualmeasurementdiver = 7,
        field_max_project_time_and_diver_time_difference = 8
    }

    public enum EnumExportApprovedData
    {
        ALL = 0,
        Approved = 1,
        Unapproved = 2,
        NULL = 3
    }

    public enum ExportFileType
    {
        NITG = 0,
        XLSX = 1,
        MON = 2,
        CSV = 3,
        DAT = 4
    }

    public enum FieldDeviceType
    {
        DiverMate = 0,
        DiverPocket = 1
    }

    public enum GravityType
    {
        DEFAULT = 0,
        CALCULATED = 1,
        USERDEFINED = 2
    }

    public enum LocationImportStatus
    {
        imported = 0,
        updated = 1,
        notimported = 2,
        importedwitherrors = 3,
        updatedwitherrors = 4
    }

    public enum LoggerSampleRateUnit
    {
        Hour = 0,
        Minute = 1,
        Second = 2,
        HalfSecond = 3
    }

    public enum LoggerStatus
    {
        Started = 0,
        Stopped = 1,
        FutureStart = 2,
        Unknown = 3
    }

    public enum MergeTimeSeries
    {
        Manual = 0,
        Auto = 1
    }

    public enum MethodListCategory
    {
        All = 0,
        NewTDEditor = 1,
        TD14_15_16 = 2,
        Micro15_Cera16 = 3,
        OldTD = 4,
        NotTD = 5,
        Fixed = 6,
        Average = 7,
        CTD17 = 8,
        DXT19 = 9,
        TD19 = 10,
        TD21 = 11,
        CTD24 = 12,
        None = 13
    }

    public enum ParameterType
    {
        Unknown = 0,
        DiverPressure = 1,
        Temperature = 2,
        Conductivity = 3,
        Flowman = 4,
        CompensatedPressure = 5,
        Length = 6,
        Altitude = 7,
        Rain = 8,
        Intergrator = 9,
        Permittivity = 10,
        Moisture = 11,
        Velocity = 12,
        BaroPressure = 13,
        AirTemperature = 14,
        EChannel1 = 31,
        EChannel2 = 32,
        EChannel3 = 33
    }

    public enum PlotPosition
    {
        Top = 0,
        Bottom = 1
    }

    public enum PlotStyle
    {
        Line = 0,
        Bar = 1
    }

    public enum PlotVerticalAxis
    {
        Left = 0,
        Right = 1
    }

    public delegate void ProcessingEventHandler(object sender, ProcessEventArgs e);

    public enum ProjectTimeType
    {
        SystemTime = 1,
        WinterTime = 2,
        SummerTime = 3,
        UTC = 4
    }

    public enum QuickProgramSettingsMPType
    {
        File = 0,
        Manual = 1,
        NoChange = 2
    }

    public enum RequestType
    {
        Typeid = 0,
        PressureRange = 1,
        ConductivityRange = 2,
        Reference = 3,
        Temperature = 4,
        Null = 5
    }

    public enum SectionType
    {
        Head = 0,
        Loggersettings = 1,
        Channel = 2,
        ChannelFromDataHead = 3,
        Seriessettings = 4,
        Data = 5,
        ChannelOfESense = 6
    }

    public delegate void SqlCeConversionHandler(bool done, bool success, int percent, string msg);

    public delegate List<TableSchema> SqlTableSelectionHandler(List<TableSchema> schema);

    public enum TypeOfConnectedDevice
    {
        ReadingUnit = 0,
        DiverGate = 1
    }

    public enum TypeOfReadingUnit
    {
        ReadingUnit = 0,
        InterfaceCable = 1,
        InterfaceCableWithBaroSensor = 2,
        DiverGate = 3
    }

    public enum XlsxExportColumn
    {
        MonitoringPoint = 0,
        SerialNumber = 1,
        TimeStamp = 2,
        Pressure = 3,
        Temperature = 4,
        Conductivity = 5,
        WaterLevel = 6,
        WaterLevelReference = 7,
        Salinity = 8
    }
}
