/*
 * Turns a DatFile into a MON-style text file held in memory. The file has a fixed banner, a
 * logger-settings block and a series-settings block with start and end time, each listing every
 * channel. It ends with a data section: a count line, then one line per measurement. The
 * list-returning Export builds the text, and the path overload writes its single result to disk.
 * Numbers and dates use a cloned invariant culture so the output does not depend on the machine's
 * locale, while the header date and time come from the local clock at export time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using ALTALIX.Diver.DataFormats;
using ALTALIX.Diver.Devices;
using ALTALIX.Diver.Interfaces;
using ALTALIX.Diver.Utilities;

namespace ALTALIX.Diver.Exporters
{
	public class DatToMonExporter:IDatFileExporter
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Maps the numeric series code to the display name on the instrument type line; codes
		/// outside the listed enum members fall to the default text.
		/// </summary>
		private string GetDiverName(ushort dataLoggerSerie)
		{
			switch ((DataLoggerSerieType)dataLoggerSerie)
			{
				case DataLoggerSerieType.MiniOrBaro:
					return "Mini-Diver";
				case DataLoggerSerieType.BaroV3:
					return "Diver-DXT";
				case DataLoggerSerieType.Micro:
					return "Micro-Diver";
				case DataLoggerSerieType.Cera:
					return "Cera-Diver";
				case DataLoggerSerieType.CTD:
					return "CTD-Diver";
				default:
					return "UNKOWN";

			}
		}

		public string FormatName
		{
			get { return "MON"; }
		}

		/// <summary>
		/// Writes the first and only export result to path; any exception is logged and reported as
		/// false instead of being thrown.
		/// </summary>
		public bool Export(DatFile file, string path)
		{
			var result=false;

			try
			{
				Export(file).First().Stream.SaveAsFile(path,false);
				result = true;
			}
			catch (Exception exc)
			{
				log.Error(string.Format("Error during exporting to {0} format",FormatName), exc);
			}

			return result;
		}

		/// <summary>
		/// Returns a one-element list whose stream is positioned at the start and stays open for
		/// the caller.
		/// </summary>
		public List<ExportResult> Export(DatFile file, DateTime? measurementNewerThan=default(DateTime?))
		{
			var comp="Do";

			// InvariantCulture is read-only, so it is cloned before the separators are set: '.'
			// for decimals and no group separator, so 1234.5 is written as 1234.5 with no
			// thousands mark.
			var frecInfo = CultureInfo.InvariantCulture;
			frecInfo = (CultureInfo)frecInfo.Clone();
            frecInfo.NumberFormat.NumberDecimalSeparator = ".";
            frecInfo.NumberFormat.NumberGroupSeparator = "";

			var ms =new MemoryStream();
			var sw = new StreamWriter(ms);
			sw.WriteLine("Data file for DataLogger.");
			sw.WriteLine("==============================================================================");
			sw.WriteLine(string.Format("COMPANY    : {0}","Contoso Hydro Instruments"));
			sw.WriteLine(string.Format("COMP.STATUS: {0}",comp ));
			sw.WriteLine(string.Format("DATE       : {0}", DateTime.Now.ToString("dd/MM/yyyy",frecInfo)));
			sw.WriteLine(string.Format("TIME       : {0}", DateTime.Now.ToString("HH:mm:ss", frecInfo)));
			sw.WriteLine(string.Format("FILENAME   : {0}", "UNKOWN"));
			sw.WriteLine(string.Format("CREATED BY : {0}", "ALTALIX Diver-Deamon 1.0.0.0"));
			sw.WriteLine("==========================    BEGINNING OF DATA     ==========================");
			sw.WriteLine("[Logger settings]");
			sw.WriteLine(string.Format("  Instrument type         ={0}={1}", GetDiverName(file.DataLoggerSerie), file.DataLoggerSerie));
			sw.WriteLine("  Status                  =Started =0");
			sw.WriteLine(string.Format("  Serial number           ={0}", file.SerialNumber));
			sw.WriteLine(string.Format("  Instrument number       ={0}", file.InstrumentNumber));
			sw.WriteLine("                          =0");
			sw.WriteLine(string.Format("  Location                ={0}", file.LocationCode));
			sw.WriteLine(string.Format("  Sample period           ={0}", file.SampleInterval.ToString("dd\\ hh\\:mm\\:ss\\ f")));
			sw.WriteLine(string.Format("  Sample method           ={0}", file.SampleMethod));
			sw.WriteLine(string.Format("  Number of channels      ={0}",file.Channels.Length));

			// Channel 1 gets the master level and altitude lines, and every other channel gets two
			// blank lines in their place, so each channel block has the same length.
			for(var i=0;i<file.Channels.Length;i++)
			{
				var chan=file.Channels[i];
				sw.WriteLine(string.Format("[Channel {0}]", (i+1)));
				sw.WriteLine(string.Format("  Identification          ={0}",chan.IdentificationCode));
				sw.WriteLine(string.Format("  Reference level         ={0}{1}",chan.Reference.ToString(frecInfo).PadRight(10), chan.ReferenceUnit));
				sw.WriteLine(string.Format("  Range                   ={0}{1}",chan.Range.ToString(frecInfo).PadRight(10), chan.RangeUnit));
				if (i == 0)
				{
					sw.WriteLine("  Master level            =0         m");
					sw.WriteLine("  Altitude                =0         m");
				}
				else
				{
					sw.WriteLine();
					sw.WriteLine();
				}
			}

			sw.WriteLine("[Series settings]");
			sw.WriteLine(string.Format("  Serial number           ={0}", file.SerialNumber));
			sw.WriteLine(string.Format("  Instrument number       ={0}", file.InstrumentNumber));
			sw.WriteLine(string.Format("  Location                ={0}", file.LocationCode));
			sw.WriteLine(string.Format("  Sample period           ={0}", file.SampleInterval.ToString("dd\\ hh\\:mm\\:ss\\ f",frecInfo)));
			sw.WriteLine(string.Format("  Sample method           ={0}", file.SampleMethod));
			// Written seconds first, then minutes and hours, then day, month and two-digit year.
			sw.WriteLine(string.Format("  Start date / time       ={0}", file.StartTime.ToString("ss:mm:HH dd/MM/yy",frecInfo)));
			// Without a last measurement time, the end time repeats the start time.
			sw.WriteLine(string.Format("  End date / time         ={0}", (file.LastMeasurementTime ?? file.StartTime).ToString("ss:mm:HH dd/MM/yy", frecInfo)));

			for (var i = 0; i < file.Channels.Length; i++)
			{
				var chan = file.Channels[i];
				sw.WriteLine(string.Format("[Channel {0} from data header]", (i + 1)));
				sw.WriteLine(string.Format("  Identification          ={0}", chan.IdentificationCode));
				sw.WriteLine(string.Format("  Reference level         ={0}{1}", chan.Reference.ToString(frecInfo).PadRight(10), chan.ReferenceUnit));
				sw.WriteLine(string.Format("  Range                   ={0}{1}", chan.Range.ToString(frecInfo).PadRight(10), chan.RangeUnit));
				if (i == 0)
				{
					sw.WriteLine("  Master level            =0         m");
					sw.WriteLine("  Altitude                =0         m");
				}
				else
				{
					sw.WriteLine();
					sw.WriteLine();
				}
			}

			sw.WriteLine("[Data]");
			// The data section opens with the measurement count; each following line holds a
			// timestamp with tenths of a second, then the channel values.
			sw.WriteLine(string.Format("{0}",file.Measurements.Count));
			foreach (var measurement in file.Measurements)
			{
				sw.Write(string.Format("{0}",measurement.DateTime.ToString("yyyy/MM/dd HH:mm:ss.f ", frecInfo)));
				foreach(var value in measurement.Values)
				{
					// Each value is written in general format, cut to 11 characters, stripped of
					// trailing zeros only when it has a decimal point, and right-aligned in 11
					// columns. For example, 1234.56789012345 becomes 1234.567890 after the cut and
					// 1234.56789 after trimming.
					var txt = value.ToString("",frecInfo);
					txt = (txt.Length > 11) ? txt.Remove(11) : txt;
					if (txt.Contains('.'))
					{
						txt = txt.TrimEnd('0');
					}

					if (txt.Length == 0)
					{
						txt = "0";
					}
					sw.Write(string.Format(" {0}",txt.PadLeft(11)));
					
				}
				sw.WriteLine();
			}
			sw.WriteLine("END OF DATA FILE OF DATALOGGER FOR WINDOWS");
			// The writer is flushed but not disposed, since disposing it would close the memory
			// stream; Position is reset so readers start at the first byte.
			sw.Flush();
			ms.Position = 0;

			return new List<ExportResult>{new ExportResult(){Format = FormatName, Stream = ms}};
		}
	}
}
