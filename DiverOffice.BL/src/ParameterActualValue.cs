/*
 * Models single logger parameter readings and a fixed-size collection of them. A reading carries
 * the parameter name, type, value with unit, timestamp and sequence; the typed constructor first
 * asks LoggerController to adjust the unit for that parameter type. The collection keeps its
 * readings in an array sized at construction and rebuilds a five-column DataTable on every read of
 * DTActualData, rounding each value with a digit format chosen by parameter type. Reads through
 * the indexer at or past the size return null, writes there are ignored, and slot 0 is exposed as
 * the absolute pressure value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DiverOffice.DB;
using System.Data;

namespace DiverOffice.BL
{
    public class ParameterActualValue
    {
        /// <summary>
        /// Defaults: empty parameter name, value 0 with an empty unit, the current local time,
        /// Unknown type and sequence -1.
        /// </summary>
        public ParameterActualValue()
        {
            Parameter = "";
            ParameterValueUnit = new ValueUnit(0, "");
            MeasurementDateTime = DateTime.Now;
            ParameterType = ParameterType.Unknown;
            Sequence = -1;
        }

        /// <summary>
        /// strUnit must not be null, because it is trimmed; the type stays Unknown.
        /// </summary>
        public ParameterActualValue(string strParameter, double nValue, string strUnit, DateTime dtmeasurementDateTime)
        {
            Parameter = strParameter;
            ParameterValueUnit = new ValueUnit(nValue, strUnit.Trim());
            MeasurementDateTime = dtmeasurementDateTime;
            ParameterType = ParameterType.Unknown;
            Sequence = -1;
        }

        public ParameterActualValue(string strParameter, double nValue, string strUnit, DateTime dtmeasurementDateTime, ParameterType paramType)
        {
            // The unit is swapped for what LoggerController returns for this parameter type and
            // then trimmed. Because this calls LoggerController.GetInstance, building a reading
            // can create that controller.
            strUnit = LoggerController.GetInstance().GetValidRangeUnitForActualData(strUnit, paramType);
            Parameter = strParameter;
            ParameterValueUnit = new ValueUnit(nValue, strUnit.Trim());
            MeasurementDateTime = dtmeasurementDateTime;
            ParameterType = paramType;
            Sequence = -1;
        }

        public string Parameter { get; set; }
        public ParameterType ParameterType { get; set; }
       
        public ValueUnit ParameterValueUnit { get; set;}

        public DateTime MeasurementDateTime { get; set; }

        public int Sequence { get; set; }
    }

    /// <summary>
    /// The class to represent the collection for actual logger parameter values
    /// </summary>
    public class ActualValueCollection : IEnumerable
    {
        private int count = -1;
        private DataTable dtActualData;
        private ParameterActualValue[] actualValues;

        /// <summary>
        /// Slots start as null. Each one must be filled through the indexer before DTActualData or
        /// ActualValueAbsolutePressureInApplicationUnit read it, since both dereference the slots;
        /// enumeration just yields null for an empty slot.
        /// </summary>
        public ActualValueCollection(int nSize)
        {
            if (nSize <= 0)
            {
                count = 0;
            }

            count = nSize;
            actualValues = new ParameterActualValue[nSize];
            dtActualData = new DataTable();
            dtActualData.Columns.Add("parameter", typeof(System.String));
            dtActualData.Columns.Add("value", typeof(decimal));
            dtActualData.Columns.Add("unit", typeof(System.String));
            dtActualData.Columns.Add("dateandtime", typeof(DateTime));
            dtActualData.Columns.Add("sequence", typeof(int));
        }

        public DataTable DTActualData
        {
            get
            {
                // The same table object is cleared and refilled on every get, so a reference
                // returned earlier changes with the next read.
                dtActualData.Clear();

                for (int i = 0; i < count; i++)
                {
                    
                    DataRow row;
                    // Default format for types not handled below. Pressure formats depend on the
                    // unit and the value, conductivity formats on the value and the unit, and
                    // temperature uses one fixed format.
                    string strNumberOfDigits = Utility.NumberOfDigitsForUnknownParameter;
                    row = dtActualData.NewRow();
                    row[0] = LoggerParameter.GetParameterGuiName(actualValues[i].Parameter, actualValues[i].ParameterType);
                    if (actualValues[i].ParameterType == ParameterType.DiverPressure
                        || actualValues[i].ParameterType == ParameterType.CompensatedPressure
                        || actualValues[i].ParameterType == ParameterType.BaroPressure)
                    {
                        strNumberOfDigits = Utility.GetNumberOfDigitsForPressure(actualValues[i].ParameterValueUnit.ExportUnit, actualValues[i].ParameterValueUnit.Value);
                    }
                    else if (actualValues[i].ParameterType == ParameterType.Temperature || actualValues[i].ParameterType == ParameterType.AirTemperature)
                    {
                        strNumberOfDigits = Utility.NumberOfDigitsForTemperature;
                    }
                    else if (actualValues[i].ParameterType == ParameterType.Conductivity)
                    {
                        strNumberOfDigits = Utility.GetNumberOfDigitsForConductivity(actualValues[i].ParameterValueUnit.Value, actualValues[i].ParameterValueUnit.ExportUnit);
                    }

                    // The double is formatted with the chosen digit string and parsed back as a
                    // decimal, so the table holds the rounded value; for example, a format of "F2"
                    // turns 12.3456 into 12.35.
                    row[1] = Convert.ToDecimal(actualValues[i].ParameterValueUnit.Value.ToString(strNumberOfDigits));


                    // The unit column gets GuiUnit, not the ExportUnit used to choose the digits.
                    row[2] = actualValues[i].ParameterValueUnit.GuiUnit;
                    row[3] = actualValues[i].MeasurementDateTime;
                    row[4] = actualValues[i].Sequence;
                    dtActualData.Rows.Add(row);

                }
                return dtActualData;
            }
        }

        public int Count
        {
            get
            {
                return count;
            }
        }

        //Implement IEnumerable
        public IEnumerator GetEnumerator()
        {
            // Yields exactly Count slots, including any that are still null.
            for (int i = 0; i < Count; i++)
            {
                yield return actualValues[i];
            }
        }


        /// <summary>
        /// Negative indexes are not checked here, so the array throws IndexOutOfRangeException for
        /// them.
        /// </summary>
        public ParameterActualValue this[int nIndex]
        {
            get
            {
                if (nIndex >= count)
                    return null;
                else
                    return actualValues[nIndex];
            }
            set
            {
                if (nIndex < count)
                    actualValues[nIndex] = value;
            }

        }

        public ValueUnit ActualValueAbsolutePressureInApplicationUnit
        {
            get
            {
                // Reads slot 0 with no unit conversion. With a size of 0 there is no slot 0, and
                // this throws IndexOutOfRangeException.
                return actualValues[0].ParameterValueUnit;
            }
        }


    }
}
