/*
 * Get command 'D' that sends no data and parses the logger's 17-character date and time text with
 * the yy/MM/dd HH:mm:ss invariant format. It shares its code and size with SetDateTimeCommand;
 * only the request type differs, and that keeps their factory keys apart.
 */
using System;
using System.Globalization;
using ALTALIX.Diver.Interfaces;
using ALTALIX.Diver.Utilities;

namespace ALTALIX.Diver.Communication.DataLoggerCommands
{
	public class GetDateTimeCommand : DataLoggerCommandBase
	{
		private const string DATE_TIME_FORMAT = @"yy/MM/dd HH:mm:ss";

		#region - Properties -
		public override string Name
		{
			get { return "Get the date & time"; }
		}

		public override char CommandCode
		{
			get { return 'D'; }
		}

		public override byte DataFieldSize
		{
			get { return 17; }
		}

		public override DataLoggerType SupportedDataLoggerType
		{
			get { return DataLoggerType.Diver; }
		}

		public override RequestType RequestType
		{
			get { return RequestType.Get; }
		}
		#endregion

		#region - Methods -
		public override DiverFrame CreateRequest(object parameter)
		{
			// Any non-null parameter is rejected because the request carries no data field.
			if (parameter != null) { throw new ArgumentException("No parameter can be set"); }

			return new DiverFrame(DiverCommand, null);
		}
		public override object GetResponseData(DiverFrame diverFrame)
		{
			base.GetResponseData(diverFrame);

			var str = EndianBitConverter.Little.ToString(diverFrame.DataField, 0, DataFieldSize);

			DateTime date;
			// A field that does not match the format throws, and the message names both the text
			// and the format.
			if (!DateTime.TryParseExact(str,
				DATE_TIME_FORMAT,
				CultureInfo.InvariantCulture,
				DateTimeStyles.NoCurrentDateDefault, out date))
			{
				throw new Exception(
					string.Format("Unable to parse {0} to a datetime using format {1}",
						str, DATE_TIME_FORMAT));
			}

			return date;
		}
		#endregion
	}
}
