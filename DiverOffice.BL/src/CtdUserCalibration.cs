/*
 * Defines nested data holders for the partial CtdUserCalibration class: an immutable calibration
 * history record and index-addressed lists built on ArrayList. Each list adds items at the end, so
 * an item's index is its position in the order of AddRow calls. GetRowByID returns the item at
 * that index, or null when the index is outside 0..Count-1. Reset empties a list so it can be
 * filled again.
 */
using System;

namespace DiverOffice.BL
{
    public partial class CtdUserCalibration
    {
        /// <summary>
        /// Holds only the two nested private types, so they can be used only inside this class.
        /// </summary>
        internal class DiagnosticData
        {
            /// <summary>
            /// Read-only pair of a timestamp and a double, both fixed by the constructor.
            /// </summary>
            private class DiagnosticDataRow
            {
                private double value;
                private System.DateTime timeStamp;

                public DateTime TimeStamp
                {
                    get
                    {
                        return timeStamp;
                    }
                }

                public double Value
                {
                    get
                    {
                        return value;
                    }
                }

                public DiagnosticDataRow(
                    System.DateTime dtTimeStamp,
                    double dValue)
                {
                    timeStamp = dtTimeStamp;
                    value = dValue;
                }
            }

            private class DiagnosticDataRowCollection
            {
                /// <summary>
                /// ArrayList stores items as object, so reads must cast back to the row type.
                /// </summary>
                private System.Collections.ArrayList diagnosticDataRows;

                public DiagnosticDataRowCollection()
                {
                    diagnosticDataRows=new System.Collections.ArrayList();
                }

                public void Reset()
                {
                    diagnosticDataRows.Clear();
                }

                public int Count
                {
                    get
                    {
                        return diagnosticDataRows.Count;
                    }
                }

                /// <summary>
                /// The range check means an index of -1 or Count returns null instead of letting
                /// the ArrayList indexer throw.
                /// </summary>
                public CtdUserCalibration.CalibrationHistoryRow GetRowByID(int nRowID)
                {
                    if(nRowID<Count && nRowID>=0)
                    {
                        return (CtdUserCalibration.CalibrationHistoryRow)diagnosticDataRows[nRowID];
                    }
                    return null;
                }

                /// <summary>
                /// Stores whatever row it is given, at the end of the list.
                /// </summary>
                public void AddRow(CtdUserCalibration.CalibrationHistoryRow calibrationRow)
                {
                    diagnosticDataRows.Add(calibrationRow);
                }
            }
        }

        /// <summary>
        /// Immutable record: every value is set once in the constructor and exposed through
        /// get-only properties.
        /// </summary>
        internal class CalibrationHistoryRow 
        {
            private int r0;
            private int r1;
            private int r2;
            private int r3;
            private int r4;
            private int r5;
            private System.DateTime calibrationTime;
            private int sequenceNumber;

            public int SequenceNumber
            {
                get
                {
                    return sequenceNumber;
                }
            }

            public System.DateTime CalibrationTime
            {
                get
                {
                    return calibrationTime;
                }
            }

            public int R0
            {
                get
                {
                    return r0;
                }
            }
            
            public int R1
            {
                get
                {
                    return r1;
                }
            }

            public int R2
            {
                get
                {
                    return r2;
                }
            }

            public int R3
            {
                get
                {
                    return r3;
                }
            }

            public int R4
            {
                get
                {
                    return r4;
                }
            }

            public int R5
            {
                get
                {
                    return r5;
                }
            }

            /// <summary>
            /// Values are stored as passed, with no range or ordering checks on the sequence number
            /// or time.
            /// </summary>
            public CalibrationHistoryRow(
                System.DateTime dtCalibrationTime,
                int nSequenceNumber,
                int nR0,
                int nR1,
                int nR2,
                int nR3,
                int nR4,
                int nR5
                )
            {
                calibrationTime=dtCalibrationTime;
                sequenceNumber=nSequenceNumber;
                r0=nR0;
                r1=nR1;
                r2=nR2;
                r3=nR3;
                r4=nR4;
                r5=nR5;
            }

        }

        /// <summary>
        /// Ordered list of history rows addressed by zero-based position.
        /// </summary>
        internal class CalibrationHistoryRowCollection
        {
            /// <summary>
            /// Rows are stored as object, so GetRowByID casts them back to CalibrationHistoryRow.
            /// </summary>
            private System.Collections.ArrayList calibrationHistoryRows;

            public CalibrationHistoryRowCollection() 
            {
                calibrationHistoryRows=new System.Collections.ArrayList();
            }

            /// <summary>
            /// After Reset, Count is 0 and every GetRowByID call returns null until rows are added
            /// again.
            /// </summary>
            public void Reset()
            {
                calibrationHistoryRows.Clear();
            }

            public int Count
            {
                get
                {
                    return calibrationHistoryRows.Count;
                }
            }

            /// <summary>
            /// Valid indexes are 0 to Count-1; with three rows, 0, 1 and 2 return rows while 3 or
            /// -1 return null. A null row that was added also comes back as null, so callers cannot
            /// tell it apart from an out-of-range index.
            /// </summary>
            public CalibrationHistoryRow GetRowByID(int nRowID)
            {
                if(nRowID<Count && nRowID>=0)
                {
                    return (CalibrationHistoryRow)calibrationHistoryRows[nRowID];
                }
                return null;
            }

            /// <summary>
            /// Duplicates are not checked, so adding the same row twice makes it reachable at two
            /// indexes.
            /// </summary>
            public void AddRow(CalibrationHistoryRow calibrationRow)
            {
                calibrationHistoryRows.Add(calibrationRow);
            }
        }
    }

}
