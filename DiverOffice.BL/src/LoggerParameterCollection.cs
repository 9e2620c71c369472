/*
 * Holds a logger's parameters in a SortedList keyed by ParameterID, so enumeration and Values[0]
 * follow ascending ID order. A collection is filled from an array, from a database table (one row
 * per parameter, each built with the same barometric compensation method), or by copying another
 * collection item by item. Lookups by ParameterType scan the values linearly. Add, Remove and the
 * compensated-pressure replacement all work on the same list, so a ParameterID can appear at most
 * once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DiverOffice.BL
{
    public class LoggerParameterCollection : IEnumerable<LoggerParameter>
    {
        #region Attributes

        /// <summary>
        /// Keyed by ParameterID; SortedList keeps the keys ascending and rejects duplicate keys.
        /// </summary>
        private SortedList<int, LoggerParameter> m_loggerParameters;

        #endregion

        #region Properties

        public SortedList<int, LoggerParameter> LoggerParameters => m_loggerParameters;

        #endregion

        #region Constructors

        public LoggerParameterCollection()
        {
            m_loggerParameters = new SortedList<int, LoggerParameter>();
        }

        /// <summary>
        /// Adds the elements in array order; a duplicate ParameterID makes Add throw and stops the
        /// loop, and the elements added before it stay in place.
        /// </summary>
        public LoggerParameterCollection(LoggerParameter[] parameters)
        {
            m_loggerParameters = new SortedList<int, LoggerParameter>();
            for (var i = 0; i < parameters.Length; i++)
            {
                Add(parameters[i]);
            }
        }

        /// <summary>
        /// Builds one LoggerParameter per row and gives every one the same
        /// barometricCompensationMethod; a null table yields an empty collection.
        /// </summary>
        public LoggerParameterCollection(DataTable dtLoggerParameters,
            BarometricCompensationMethod barometricCompensationMethod)
        {
            m_loggerParameters = new SortedList<int, LoggerParameter>();
            if (dtLoggerParameters != null)
            {
                LoggerParameter param;
                // Rows are read through a view ordered by parameter_id rather than in table order.
                var sortedToTable = new DataView(dtLoggerParameters);
                sortedToTable.Sort = "parameter_id";
                for (var i = 0; i < dtLoggerParameters.Rows.Count; i++)
                {
                    // A DBNull chart limit falls back to double.MinValue or double.MaxValue; a
                    // non-null value must already be a boxed double, or the cast throws
                    // InvalidCastException.
                    Double chartMinValue = double.MinValue;
                    Double chartMaxValue = double.MaxValue;
                    if (sortedToTable[i].Row["chart_max_value"] != DBNull.Value)
                    {
                        chartMaxValue = (double) sortedToTable[i].Row["chart_max_value"];
                    }

                    if (sortedToTable[i].Row["chart_min_value"] != DBNull.Value)
                    {
                        chartMinValue = (double) sortedToTable[i].Row["chart_min_value"];
                    }

                    // The reference and range columns are unboxed as decimal before conversion, so
                    // they must hold decimal values. The id columns go through Convert.ToInt32 and
                    // are cast to their enums, which C# does without any range check.
                    param = new LoggerParameter(Convert.ToInt32(sortedToTable[i].Row["parameter_id"]),
                        sortedToTable[i].Row["parameter_name"].ToString(),
                        (ParameterType) Convert.ToInt32(sortedToTable[i].Row["parameter_type_id"]),
                        Convert.ToDouble((decimal) sortedToTable[i].Row["reference"]),
                        Convert.ToDouble((decimal) sortedToTable[i].Row["range"]),
                        (string) sortedToTable[i].Row["parameter_unit"],
                        (ChartAxis) Convert.ToInt32(sortedToTable[i].Row["axis_id"]),
                        (ChartType) Convert.ToInt32(sortedToTable[i].Row["chart_type_id"]),
                        chartMaxValue, chartMinValue,
                        (bool) sortedToTable[i].Row["chart_axis_inverted"],
                        (bool) sortedToTable[i].Row["chart_axis_autoscale"],
                        Convert.ToInt32(sortedToTable[i].Row["chart_series_color"]), barometricCompensationMethod);
                    Add(param);
                }
            }
        }

        /// <summary>
        /// Copies each parameter through LoggerParameter's copy constructor and keeps the same ID
        /// order.
        /// </summary>
        public LoggerParameterCollection(LoggerParameterCollection loggerParameterCollection)
        {
            if (loggerParameterCollection == null)
            {
                return;
            }

            m_loggerParameters = new SortedList<int, LoggerParameter>();
            foreach (var item in loggerParameterCollection)
            {
                Add(new LoggerParameter(item));
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Direct key lookup; an unknown ID throws KeyNotFoundException.
        /// </summary>
        public LoggerParameter this[int parameterID] => m_loggerParameters[parameterID];

        /// <summary>
        /// Keeps overwriting param while it scans, so when several parameters share a type it
        /// returns the one with the highest ID, or null when none match. GetParameterByType returns
        /// the lowest-ID match instead.
        /// </summary>
        public LoggerParameter this[ParameterType parameterType]
        {
            get
            {
                LoggerParameter param = null;
                foreach (var key in m_loggerParameters.Keys)
                {
                    if (m_loggerParameters[key].ParameterType == parameterType)
                    {
                        param = m_loggerParameters[key];
                    }
                }

                return param;
            }
        }

        public int Count => m_loggerParameters.Count;

        public IEnumerator<LoggerParameter> GetEnumerator()
        {
            foreach (var item in m_loggerParameters.Values)
            {
                yield return item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Returns the lowest-ID parameter of that type, or LoggerParameter.InvalidParameterID when
        /// there is none; Remove(ParameterType) and the compensated-pressure replacement test for
        /// this sentinel.
        /// </summary>
        public int GetParameterIdByType(ParameterType parameterType)
        {
            foreach (var param in m_loggerParameters.Values)
            {
                if (param.ParameterType == parameterType)
                {
                    return param.ParameterID;
                }
            }

            return LoggerParameter.InvalidParameterID;
        }

        public LoggerParameter GetParameterByType(ParameterType parameterType)
        {
            return m_loggerParameters.Values.FirstOrDefault(loggerParameter =>
                loggerParameter.ParameterType == parameterType);
        }

        /// <summary>
        /// Returns the lowest-ID parameter; throws ArgumentOutOfRangeException when the collection
        /// is empty.
        /// </summary>
        public LoggerParameter GetFirstParameter()
        {
            return m_loggerParameters.Values[0];
        }

        /// <summary>
        /// Removes at most one existing CompensatedPressure parameter, the lowest-ID one, before
        /// adding. The new parameter is keyed by its own ParameterID, so Add throws if another
        /// remaining parameter already has that ID.
        /// </summary>
        public void AddCompensatedParameterIfNotExistOtherwiseReplaceIt(LoggerParameter parameter)
        {
            var parameterId = GetParameterIdByType(ParameterType.CompensatedPressure);
            if (parameterId != LoggerParameter.InvalidParameterID)
            {
                Remove(parameterId);
            }

            Add(parameter);
        }

        public bool HasCompensatedPressureParameter()
        {
            foreach (var param in m_loggerParameters.Values)
            {
                if (param.ParameterType == ParameterType.CompensatedPressure)
                {
                    return true;
                }
            }

            return false;
        }

        public bool HasPressureParameter()
        {
            foreach (var param in m_loggerParameters.Values)
            {
                if (param.ParameterType == ParameterType.DiverPressure)
                {
                    return true;
                }
            }

            return false;
        }

        public bool HasConductivityParameter()
        {
            foreach (var param in m_loggerParameters.Values)
            {
                if (param.ParameterType == ParameterType.Conductivity)
                {
                    return true;
                }
            }

            return false;
        }

        public bool HasFlowManParameter()
        {
            foreach (var param in m_loggerParameters.Values)
            {
                if (param.ParameterType == ParameterType.Flowman)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// SortedList.Add throws ArgumentException when the ParameterID is already present, whereas
        /// LoggerRecordCollection.Add ignores duplicates.
        /// </summary>
        public void Add(LoggerParameter loggerParameter)
        {
            m_loggerParameters.Add(loggerParameter.ParameterID, loggerParameter);
        }

        public bool Remove(int parameterID)
        {
            return m_loggerParameters.Remove(parameterID);
        }

        /// <summary>
        /// Removes only the lowest-ID parameter of the given type; returns false when none exists.
        /// </summary>
        public bool Remove(ParameterType parameterType)
        {
            var id = GetParameterIdByType(parameterType);
            if (id == LoggerParameter.InvalidParameterID)
            {
                return false;
            }

            return Remove(id);
        }

        public void Clear()
        {
            m_loggerParameters.Clear();
        }

        /// <summary>
        /// Returns the fixed value -1 without looking at the collection.
        /// </summary>
        public int GetInvalidParameterId()
        {
            return -1;
        }

        #endregion
    }
}
