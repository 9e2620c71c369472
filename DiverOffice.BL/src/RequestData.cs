/*
 * Holds one request's pressure and conductivity values with their units, the parameter type, a
 * logger type id and six validity flags.
 */
namespace DiverOffice.BL
{
    public class RequestData
    {
        public RequestData()
        {
            InitializeData();
        }

        public double Conductivity { get; set; }
        public string ConductivityUnit { get; set; }
        public ParameterType CurrentParameterType { get; set; }
        public double Pressure { get; set; }
        public string PressureUnit { get; set; }
        public int TypeId { get; set; }
        public bool ValidConductivityReference { get; set; }
        public bool ValidConductivityReferenceUnit { get; set; }
        public bool ValidConductivityUnit { get; set; }
        public bool ValidPressureReference { get; set; }
        public bool ValidPressureReferenceUnit { get; set; }
        public bool ValidPressureUnit { get; set; }

        /// <summary>
        /// Resets everything to unset values: -1 for the numbers and the type id, empty units,
        /// Unknown parameter type, and every validity flag true; the constructor calls it.
        /// </summary>
        public void InitializeData()
        {
            TypeId = -1;
            Pressure = -1;
            PressureUnit = string.Empty;
            Conductivity = -1;
            ConductivityUnit = string.Empty;
            CurrentParameterType = ParameterType.Unknown;
            ValidPressureUnit = true;
            ValidConductivityUnit = true;
            ValidPressureReferenceUnit = true;
            ValidConductivityReferenceUnit = true;
            ValidPressureReference = true;
            ValidConductivityReference = true;
        }
    }
}
