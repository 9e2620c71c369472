/*
 * Turns a text log into structured blocks. Open reads a path, stream or byte array into memory,
 * and the constructor parses it right away. Each CRLF-separated line becomes a lower-cased key and
 * a value split at the first colon. A "diver-gate(s)" or "diver-dxt N"/"baro-dxt N" header line
 * starts a new block, and every later line is handed to that block's Process until the next
 * header.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using ALTALIX.Diver.Utilities;
using ALTALIX.Diver.DataFormats.Household;

namespace ALTALIX.Diver.DataFormats
{
	public class LogFile
	{
		#region Fields

		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// The character that separates a key and a value
		/// </summary>
		private const char KEY_VALUE_SEPARATOR = ':';

		private byte[] rawData;
		/// <summary>
		/// Blocks are kept in the order their header lines appear in the file.
		/// </summary>
		private List<DataLoggerBlock> dataLoggerBlocks = new List<DataLoggerBlock>();

		#endregion

		#region Props

		public DiverGateSBlock DiverGateSBlock { get; private set; }

		/// <summary>
		/// Receives key/value lines until the next header. It is null before the first header, so
		/// any data line there throws.
		/// </summary>
		private HouseholdBlockBase currentBlock { get; set; }

		public ReadOnlyCollection<DataLoggerBlock> DataLoggerBlocks
		{
			get
			{
				return this.dataLoggerBlocks.AsReadOnly();
			}
		}

		#endregion

		private LogFile(byte[] rawData)
		{
			this.rawData = rawData;

			this.Initialize();
		}

		private void Initialize()
		{
			// Only "\r\n" ends a line, so a bare "\n" stays inside the text of a line.
			string[] splitted = System.Text.Encoding.ASCII.GetString(this.rawData).Split(new string[] { "\r\n" }, StringSplitOptions.None);
			foreach (var line in splitted)
			{
				if (string.IsNullOrWhiteSpace(line))
				{
					continue;
				}

				var pair = this.ParseLine(line);
				// ParseLine lower-cases keys, so headers match in any case. A second gate header
				// replaces the earlier DiverGateSBlock.
				if (pair.Key == "diver-gate(s)")
				{
					this.DiverGateSBlock = new DiverGateSBlock();
					this.currentBlock = this.DiverGateSBlock;
				}
				else if (pair.Key.StartsWith("diver-dxt ") || pair.Key.StartsWith("baro-dxt "))
				{
					var found = pair.Key.IndexOf(" ");
					if (found == -1)
					{
						throw new Exception(string.Format("Undefined DXT number in \"{0}\"", pair.Key));
					}

					int dxtNumber = -1;
					// For example, "Baro-DXT 7: x" gives key "baro-dxt 7", so the text after the
					// space "7" parses to 7 with isBaro true. "diver-dxt a" throws instead.
					if (!int.TryParse(pair.Key.Substring(found + 1), out dxtNumber))
					{
						throw new Exception(string.Format("DXT number is not an integer \"{0}\"", pair.Key));
					}

					DataLoggerBlock dxtHouseholdBlock = new DataLoggerBlock(dxtNumber, isBaro: pair.Key.StartsWith("baro-dxt "));
					this.currentBlock = dxtHouseholdBlock;
					this.dataLoggerBlocks.Add(dxtHouseholdBlock);
				}
				else
				{
					if (this.currentBlock == null)
					{
						throw new Exception(string.Format("\"{0}\" was found but no current block is defined", pair.Key));
					}

					// A failing or unhandled key is only logged, so parsing continues with the
					// next line.
					try
					{
						var result = this.currentBlock.Process(pair.Key, pair.Value);
						if (!result)
						{
							log.Warn(string.Format("Key \"{0}\" was not handled by \"{1}\"", pair.Key, this.currentBlock.GetType().Name));
						}
					}
					catch (Exception ex)
					{
						log.Error(string.Format("Key \"{0}\" with value \"{1}\" parsing threw an exception byte \"{2}\"", pair.Key, pair.Value, this.currentBlock.GetType().Name), ex);
					}
				}
			}

			this.currentBlock = null;
		}

		private KeyValuePair<string, string> ParseLine(string line)
		{
			if (line.Contains("\r\n"))
			{
				throw new Exception("Linefeed cannot be present in a line");
			}

			// Only the first colon splits, so a value such as "12:30:00" keeps its own colons.
			var keyValueSeperatorIndex = line.IndexOf(KEY_VALUE_SEPARATOR);
			if (keyValueSeperatorIndex == -1)
			{
				throw new Exception(string.Format("No separator \"{0}\" was found in the line", KEY_VALUE_SEPARATOR));
			}

			var key = line.Remove(keyValueSeperatorIndex).Trim().ToLower();
			var value = line.Substring(keyValueSeperatorIndex + 1).Trim();
			if (string.IsNullOrWhiteSpace(key))
			{
				throw new Exception("Key cannot be empty");
			}

			return new KeyValuePair<string, string>(key, value);
		}

		public static LogFile Open(byte[] rawData)
		{
			return new LogFile(rawData);
		}

		public static LogFile Open(Stream stream)
		{
			// The whole stream is read from its start, whatever its position was. The loop repeats
			// because Read may return fewer bytes than asked.
			stream.Position = 0;
			var byteBuffer = new byte[stream.Length];
			int offset = 0, read;
			while (offset < byteBuffer.Length && (read = stream.Read(byteBuffer, offset, byteBuffer.Length - offset)) > 0)
			{
				offset += read;
			}
			return LogFile.Open(byteBuffer);
		}

		public static LogFile Open(string filePath)
		{
			string fullFilePath = Path.GetFullPath(filePath);
			if (!File.Exists(fullFilePath))
			{
				throw new FileNotFoundException(filePath);
			}

			using (FileStream fs = File.Open(fullFilePath, FileMode.Open, FileAccess.Read))
			{
				return LogFile.Open(fs);
			}
		}
	}
}
