/*
 * Imports manual measurements from a delimited text file in three steps that the caller runs in
 * order. ReadAndParseFile turns each line into a row of a loose table whose first two columns are
 * "message" and "status", and counts bad lines in numErrorsAfterParsing.
 * MapImportDataToManualMeasurements takes the location, timestamp and value columns named by
 * columnMap, checks them and copies them into a typed table, counting failed rows in
 * numErrorsAfterMapping. SaveManualMeasurements then stores only the rows that passed and returns
 * a text log of every row. The images in the status column come from okSymbol and errorSymbol,
 * which this class never assigns itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Text;

using Microsoft.VisualBasic.FileIO;

using DiverOffice.DB;
using DiverOffice.BL;

namespace DiverOffice.BL
{
	public class ImportManualMeasurement
	{
		public Image errorSymbol;
		/// <summary>
		/// Reset at the start of each mapping run and raised once for each row that fails any
		/// check.
		/// </summary>
		public int numErrorsAfterMapping;
		/// <summary>
		/// Reset once the file is opened. Raised for each short or malformed line.
		/// </summary>
		public int numErrorsAfterParsing;
		public Image okSymbol;
		/// <summary>
		/// Returns a datatable of manual measurements mapped to columns names from a data table of data that will be imported.
		/// </summary>
		/// <param name="backgroundWorker">The background worker that this task will be performed.</param>
		/// <param name="dataTableImportData">datatable with data that by content and meaning correspond to columnMap values</param>
		/// <param name="columnMap">array of strings with column names in dataTableImportData that are populated manaually</param>
		/// <param name="addMonitoringPoint">flag if monitoringPoint should be added when location does not exist</param>
		/// <param name="dateFormat">format of the dates within dataTableImportData</param>
		/// <returns>A DataTabel of ManualMeasurements where location, timestamp and value matches imported data.</returns>
		public DataTable MapImportDataToManualMeasurements(BackgroundWorker backgroundWorker, DataTable dataTableImportData,
			string[] columnMap, bool addMonitoringPoint, DateFormat dateFormat)
		{
			DataTable dataTableManualMeasurements = CreateDataTableManualMeasurements();
			numErrorsAfterMapping = 0;
			var rowCounter = 0;
			var lastProgress = 0;
			foreach (DataRow importRow in dataTableImportData.Rows)
			{
				// A row is returned even when it is invalid, so every import row is added. An
				// invalid row carries a non-empty message, and SaveManualMeasurements later skips
				// rows with a message.
				DataRow row = ValidateImportDataRow(columnMap, addMonitoringPoint, dateFormat, dataTableManualMeasurements, importRow);
				
				dataTableManualMeasurements.Rows.Add(row);

				// Cancellation is checked after the current row is added, so a cancelled run
				// returns a partial table that still includes that row.
				if (backgroundWorker.CancellationPending)
				{
					break;
				}

				// Integer percentage, for example 200 rows gives 0 at row 1 and 1 at row 2.
				// Reporting only when the value rises caps the calls at 100. An empty input table
				// never enters the loop, so the count never divides by zero.
				var iProgress = 100 * (++rowCounter) / dataTableImportData.Rows.Count;
				if (iProgress <= lastProgress)
				{
					continue;
				}
				
				backgroundWorker.ReportProgress(iProgress);
				lastProgress = iProgress;
			}
			return dataTableManualMeasurements;
		}

		/// <summary>
		/// Returns a datatable of data points in a textfile matches columns given in header row if file includes header row. Else generic names are added.
		/// </summary>
		/// <param name="backgroundWorker">The background worker that this task will be performed.</param>
		/// <param name="fileName">file with seperated values to be parsed</param>
		/// <param name="includesHeader">flag if first line includes columnnames</param>
		/// <param name="startImportAtRow">line number in file to start parsing</param>
		/// <param name="delimiters">list of strings used as delimiters <example>new string[]{";"}</example> </param>
		/// <param name="dataEnclosedInQuotes">flag if text data fields are enclosed in quotes</param>
		/// <param name="inMinimumColumns">minimum number of columns needed for validating the parsed lines</param>
		/// <returns>A DataTable where each readed line in file is a DataRow with fields populated</returns>
		public DataTable ReadAndParseFile(BackgroundWorker backgroundWorker, string fileName, bool includesHeader, int startImportAtRow, string[] delimiters, bool dataEnclosedInQuotes, int inMinimumColumns)
		{
			DataTable dataTableImportData = new DataTable();
			// One-based count of lines read, including malformed ones, since it is raised in the
			// finally block. It is compared with startImportAtRow.
			int rowNumber = 1;
			FileInfo fileInfo = new FileInfo(fileName);
			long totalFileLength = fileInfo.Length;
			long progress = 0;   // Number of data bytes read of file (including n-bytes per field depending on encoding)
			long lineNum = 0;
			using (TextFieldParser parser = new TextFieldParser(fileName, Encoding.Default))
			{
				parser.HasFieldsEnclosedInQuotes = dataEnclosedInQuotes;
				parser.SetDelimiters(delimiters);
				numErrorsAfterParsing = 0;
				while (!parser.EndOfData && !backgroundWorker.CancellationPending)
				{
					try
					{
						// The line number is taken before ReadFields advances the parser, so an
						// error row names the line that failed.
						lineNum = parser.LineNumber;
						string[] fields = parser.ReadFields();
						foreach (var thisString in fields)
						{
							// Adds each field's byte length plus one for its delimiter or line
							// break, to estimate how far into the file the parser is. For example,
							// fields "A" and "12" add 2 + 3 = 5.
							progress += Encoding.Default.GetByteCount(thisString);
							++progress;
						}

						// Lines before startImportAtRow are read but discarded.
						if (rowNumber >= startImportAtRow)
						{
							if (rowNumber == startImportAtRow)
							{
								// Only the line numbered startImportAtRow builds the columns. With
								// a header, its values become the names. Without one, generic
								// names are made and the same line is imported as data.
								dataTableImportData = CreateHeader(fields, includesHeader);
								if (!includesHeader)
								{
									ParseTextLine(dataTableImportData, fields, inMinimumColumns);
								}
							}
							else
							{
								ParseTextLine(dataTableImportData, fields, inMinimumColumns); // Import this row, as it does contain data
							}
						}
					}
					catch (MalformedLineException e)
					{
						// A malformed line becomes a three-field row: a line label, a reason and
						// an empty field.
						string[] fields = new string[3];
						fields[0] = "Line " + lineNum;
						fields[2] = string.Empty;
						if (e.Message.ToUpper().Contains("DELIMITER"))
						{
							fields[1] = AppStrings.appMsgErrDelimiter;
						}

						else
						{
							fields[1] = e.Message;
						}

						var errorsBefore = numErrorsAfterParsing;
						// When the line fails before any columns exist, the table gets only the
						// two fixed columns. ParseTextLine then records a bare error row.
						if (dataTableImportData.Columns.Count == 0)
						{
							dataTableImportData = CreateHeader(new string[0], false);
						}
						ParseTextLine(dataTableImportData, fields, inMinimumColumns);
						// ParseTextLine counts an error only in its error branch. This check makes
						// sure each malformed line is counted exactly once.
						if (numErrorsAfterParsing == errorsBefore)
						{
							numErrorsAfterParsing++;
						}
					}
					finally
					{
						rowNumber++;
						// Passes 100 as the user state. An empty file never enters the loop, so
						// the zero length is never used as a divisor.
						var iProgress = (int)((progress * 100) / totalFileLength);
						backgroundWorker.ReportProgress(iProgress, 100);
					}
				}
			}
			return dataTableImportData;
		}
		/// <summary>
		/// Rows with a non-empty message are not saved. Every row, saved or not, is logged as a
		/// tuple of saved flag, location, timestamp, value, unit name and message.
		/// </summary>
		public StringBuilder SaveManualMeasurements(DataTable dataTableManualMeasurements, int lengthUnitId, string lengthUnit,
			bool addMonitoringPoint)
		{
			var listProcessedManualMeasurements = new List<(bool, string, DateTime, decimal, string, string)>();

			foreach (DataRow dataRowManualMeasurements in dataTableManualMeasurements.Rows)
			{
				bool saved = false;
				if (dataRowManualMeasurements["message"].Equals(string.Empty))
				{
					saved = SaveManualMeasurementToDatabase(dataRowManualMeasurements, lengthUnitId, addMonitoringPoint);
				}

				// The message is read after the save, so a database error written into it during
				// the save appears in the log.
				listProcessedManualMeasurements.Add((saved, dataRowManualMeasurements["location"].ToString(),
					(DateTime)dataRowManualMeasurements["timestamp"], (decimal)dataRowManualMeasurements["value"], lengthUnit,
					dataRowManualMeasurements["message"].ToString()));
			}
			return BuildImportLog(listProcessedManualMeasurements);
		}

		/// <summary>
		/// Writes the summary counts first, then the details: succeeded rows, then failed rows. If
		/// there are no rows at all, it writes a single "nothing" text instead.
		/// </summary>
		private static StringBuilder BuildImportLog(List<(bool, string, DateTime, decimal, string, string)> listProcessedManualMeasurements)
		{
			var log = new StringBuilder("");

			var importFailureList = listProcessedManualMeasurements.Where(x => x.Item1 == false).Select(x => x)
				.ToList();
			var importSucceededList = listProcessedManualMeasurements.Where(x => x.Item1 == true).Select(x => x)
				.ToList();

			LogBuilder.AddSummarySectionTitleToLog(ref log);
			LogBuilder.AddTimeStampToLog(ref log);
			LogBuilder.AddSummaryLineToLog(AppStrings.appImportManualMeasurementLogImported, importSucceededList.Count, AppStrings.appManualMeasurements, ref log);
			LogBuilder.AddSummaryLineToLog(AppStrings.appImportManualMeasurementLogNotImported, importFailureList.Count, AppStrings.appManualMeasurements, ref log);

			LogBuilder.AddDetailsSectionTitleToLog(ref log);
			if (importFailureList.Count == 0 && importSucceededList.Count == 0)
			{
				log.Append(AppStrings.appImportManualMeasurementLogNothing);
			}
			else
			{
				if (importSucceededList.Count > 0)
				{
					LogBuilder.AddSummaryLineToLog(AppStrings.appImportManualMeasurementLogImported, importSucceededList.Count, AppStrings.appManualMeasurements, ref log);
					importSucceededList.ForEach(item =>
					{
						LogBuilder.AddTimeStampedValueItemToLog(item.Item2, item.Item3, item.Item4, item.Item5, item.Item6, ref log);
					});
					log.AppendLine();
				}

				if (importFailureList.Count > 0)
				{
					LogBuilder.AddSummaryLineToLog(AppStrings.appImportManualMeasurementLogNotImported, importFailureList.Count, AppStrings.appManualMeasurements, ref log);
					importFailureList.ForEach(item =>
					{
						LogBuilder.AddTimeStampedValueItemToLog(item.Item2, item.Item3, item.Item4, item.Item5, item.Item6, ref log);
					});
					log.AppendLine();
				}
			}

			return log;
		}

		/// <summary>
		/// The message and status columns lead, as in the parsed table, so both tables show
		/// validation results in the same place.
		/// </summary>
		private DataTable CreateDataTableManualMeasurements()
		{
			var dataTableManualMeasurements = new DataTable
			{
				Columns =
				{
					{"message", typeof(string)},
					{"status", typeof(Image)},
					{"location", typeof(string)},
					{"timestamp", typeof(DateTime)},
					{"value", typeof(decimal)}
				}
			};

			return dataTableManualMeasurements;
		}
		/// <summary>
		/// Adds the two fixed columns, then one column per field. Without a header, the fields "A1"
		/// and "2.5" give the names "Col1 (A1)" and "Col2 (2.5)". A repeated header name makes
		/// Columns.Add throw a DuplicateNameException.
		/// </summary>
		private DataTable CreateHeader(string[] fields, bool includesHeader)
		{
			var datatable = new DataTable();
			datatable.Columns.Add("message", typeof(string));
			datatable.Columns.Add("status", typeof(Image));
			int iCol = 1;
			foreach (string fld in fields)
			{
				if (includesHeader)
				{
					datatable.Columns.Add(fld);
				}

				else
				{
					datatable.Columns.Add(string.Format("Col{0} ({1})", iCol, fld));
				}

				iCol++;
			}

			return datatable;
		}
		/// <summary>
		/// Joins one sentence per failed check, each followed by the raw value in parentheses.
		/// columnMap[0] is the location column, [1] the timestamp and [2] the value.
		/// </summary>
		private string ErrorMessageDataRow(bool validDateTime, bool timestampInFuture, bool validValue, bool monitorPointExists, bool addMonitoringPoint, string[] columnMap, DataRow importRow)
		{
			string message = string.Empty;

			if (!monitorPointExists && !addMonitoringPoint)
			{
				message = $"{AppStrings.appMsgErrLocationMissing} ({importRow[columnMap[0]]}). ";
			}

			if (!validDateTime)
			{
				message += $"{AppStrings.appMsgErrDateTime} ({importRow[columnMap[1]]}). "; ;
			}

			if (timestampInFuture)
			{
				message += $"{AppStrings.appMsgErrFutureDate} ({importRow[columnMap[1]]}). "; ;
			}

			if (!validValue)
			{
				message += $"{AppStrings.appMsgInvalidValue} ({importRow[columnMap[2]]}). "; ;
			}

			return message;
		}
		/// <summary>
		/// Returns null when the name is unknown and adding is off. The caller treats null as not
		/// saved.
		/// </summary>
		private Location GetExistingOrCreateNewLocation(string locationName, bool addMonitoringPoint)
		{
			var clc = LocationController.GetInstance();

			if (!clc.DoesLocationNameExist(locationName))
			{
				return addMonitoringPoint == true ? clc.AddNewLocation(new Location(locationName, false)) : null;
			}

			return clc.GetExistingLocation(locationName);
		}
		/// <summary>
		/// Any exception from the lookup counts as "does not exist". The row then gets a location
		/// error unless addMonitoringPoint is set.
		/// </summary>
		private bool MonitoringPointExistsInDatabase(string locationName)
		{
			var iDataDb = DataDBController.GetInstance().IDataDB;
			var clc = LocationController.GetInstance();
			try
			{
				return clc.DoesLocationNameExist(locationName);
			}
			catch
			{
			}

			return false;
		}
		/// <summary>
		/// A line is an error when it has fewer fields than inMinimumColumns, or when the table has
		/// fewer than two data columns. Error rows copy as many fields as fit. OK rows drop extra
		/// fields and leave missing ones empty. For example, 5 columns, 2 fields and a minimum of 3
		/// gives an Error row holding both fields.
		/// </summary>
		private DataTable ParseTextLine(DataTable dataTableImportData, string[] fields, int inMinimumColumns)
		{
			try
			{
				if (fields.Length < inMinimumColumns || dataTableImportData.Columns.Count < 4)
				{
					DataRow addRow = dataTableImportData.NewRow();
					addRow[0] = "Error";
					addRow[1] = errorSymbol;
					for (int i = 0; i < Math.Min(dataTableImportData.Columns.Count - 2, fields.Length); i++)
					{
						addRow[i + 2] = fields[i];
					}

					dataTableImportData.Rows.Add(addRow);
					numErrorsAfterParsing++;
				}

				else
				{
					var addRow = dataTableImportData.NewRow();
					addRow[0] = "OK";
					addRow[1] = okSymbol;
					for (int i = 0; i < dataTableImportData.Columns.Count - 2; i++)
					{
						if (i < fields.Length)
						{
							addRow[i + 2] = fields[i];
						}
					}

					dataTableImportData.Rows.Add(addRow);
				}
			}
			catch (MalformedLineException e)
			{
				DataRow addRow = dataTableImportData.NewRow();
				addRow[1] = AppStrings.appMsgError + e;
				dataTableImportData.Rows.Add(addRow);
			}

			return dataTableImportData;
		}

		/// <summary>
		/// The timestamp fills both Date and Time. If a measurement already exists at that location
		/// and time, its ID and Approved flag are reused, so the save edits it instead of adding a
		/// second one. An exception message is written into the row, which is then logged as not
		/// imported. The controller is disposed in every case.
		/// </summary>
		private bool SaveManualMeasurementToDatabase(DataRow dataRowManualMeasurements, int lengthUnitId, bool addMonitoringPoint)
		{
			var mc = ManualMeasurementController.GetInstance();

			try
			{
				var existingOrNewLocationAdded = GetExistingOrCreateNewLocation(dataRowManualMeasurements["location"].ToString(), addMonitoringPoint);

				if (existingOrNewLocationAdded == null)
				{
					return false;
				}

				var dateTime = (DateTime)dataRowManualMeasurements["timestamp"];

				var manualMeasurement = new ManualMeasurement
				{
					LocationID = existingOrNewLocationAdded.ID,
					LocationName = existingOrNewLocationAdded.Name,
					Date = dateTime,
					Time = dateTime,
					LengthUnitID = lengthUnitId,
					Value = Convert.ToDecimal(dataRowManualMeasurements["value"])
				};
				var existing = mc.GetManualMeasurementAtTimeStamp(existingOrNewLocationAdded.ID, dateTime);

				if (existing != null)
				{
					manualMeasurement.MeasurementID = existing.MeasurementID;
					manualMeasurement.Approved = existing.Approved;
				}

				mc.SaveAndEditManualMeasurement(manualMeasurement);
				return true;
			}
			catch (Exception e)
			{
				dataRowManualMeasurements["message"] = e.Message;
				return false;
			}
			finally
			{
				mc.Dispose();
			}
		}

		/// <summary>
		/// The date separator is detected from the timestamp text itself before parsing. The future
		/// check compares against local time. Location, timestamp and value are filled in even when
		/// a check fails, so the log can show what was read.
		/// </summary>
		private DataRow ValidateImportDataRow(string[] columnMap, bool addMonitoringPoint, DateFormat dateFormat,
			DataTable dataTableManualMeasurements, DataRow importRow)
		{
			var row = dataTableManualMeasurements.NewRow();
			var dateSeparator = Utility.GetDateSeparator(importRow[columnMap[1]].ToString());
			var validDateTime = Utility.ParseTimestamp(importRow[columnMap[1]].ToString(), out var timeStamp, dateFormat,
				dateSeparator);
			var timestampInFuture = timeStamp > DateTime.Now;
			var validValue = Utility.ParseDecimal(importRow[columnMap[2]].ToString(), out var value);
			var monitoringPointExist = MonitoringPointExistsInDatabase(importRow[columnMap[0]].ToString());

			row["message"] = string.Empty;
			row["status"] = okSymbol;

			if (!validDateTime || timestampInFuture || !validValue || (!monitoringPointExist && !addMonitoringPoint))
			{
				numErrorsAfterMapping++;
				row["status"] = errorSymbol;
				row["message"] = ErrorMessageDataRow(validDateTime, timestampInFuture, validValue, monitoringPointExist, addMonitoringPoint, columnMap, importRow);
			}

			row["location"] = importRow[columnMap[0]].ToString(); ;
			row["timestamp"] = timeStamp;
			row["value"] = value;
			return row;
		}
	}
}
