/*
 * Pairs a numeric value with the unit names used for export and for display, which can differ.
 */
namespace DiverOffice.BL
{
    public class ValueUnit
    {
        /// <summary>
        /// With one unit name, export and display both use it.
        /// </summary>
        public ValueUnit(double value, string unit)
        {
            Value = value;
            ExportUnit = unit;
            GuiUnit = unit;
        }

        public ValueUnit(double value, string exportUnit, string guiUnit)
        {
            Value = value;
            ExportUnit = exportUnit;
            GuiUnit = guiUnit;
        }

        /// <summary>
        /// Copies the three values from source into a new object.
        /// </summary>
        public ValueUnit(ValueUnit source)
        {
            Value = source.Value;
            ExportUnit = source.ExportUnit;
            GuiUnit = source.GuiUnit;
        }

        /// <summary>
        /// Both names are taken from the application unit's ExportName and GuiName.
        /// </summary>
        public ValueUnit(double value, ApplicationUnit applicationUnit)
        {
            Value = value;
            ExportUnit = applicationUnit.ExportName;
            GuiUnit = applicationUnit.GuiName;
        }

        public double Value { get; set; }
        public string ExportUnit { get; set; }
        public string GuiUnit { get; set; }
    }
}
