/*
 * System-type command 'B' with a 17-byte field that sends a start date and time and reads one
 * back. The request formats the DateTime as yy/MM/dd HH:mm:ss text in the invariant culture. After
 * the base class validates the response, it is parsed back with the same format.
 */
using System;
using System.Text;
using ALTALIX.Diver.Interfaces;
using System.Globalization;
using ALTALIX.Diver.Utilities;

namespace ALTALIX.Diver.Communication.DataLoggerCommands
{
    public class FutureStartCommand : DataLoggerCommandBase
    {
		private const string DATE_TIME_FORMAT = @"yy/MM/dd HH:mm:ss";

		#region - Properties -
		public override string Name
		{
			get { return "Future Start"; }
		}

		public override char CommandCode
		{
			get { return 'B'; }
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
			get { return RequestType.System; }
		}
		#endregion

		#region - Methods -
		public override DiverFrame CreateRequest(object parameter)
		{
			// Only a non-null DateTime passes these checks; any other type throws before
			// formatting.
			if (parameter == null) { throw new ArgumentNullException("Parameter"); }
			if (!(parameter is DateTime) && !(parameter is DateTime?)) { throw new ArgumentException("Parameter should be off type DateTime"); }
			if (parameter is DateTime?)
			{
				if (!((DateTime?)parameter).HasValue) { throw new ArgumentException("DateTime? does not has a value", "Parameter"); }
			}

			// Six two-digit values plus two slashes, a space and two colons give exactly 17
			// characters, matching DataFieldSize.
			var date = ((DateTime)parameter).ToString(DATE_TIME_FORMAT, CultureInfo.InvariantCulture);
			return new DiverFrame(DiverCommand, EndianBitConverter.Little.GetBytes(date));
		}
		public override object GetResponseData(DiverFrame diverFrame)
		{
			base.GetResponseData(diverFrame);

			// Decodes exactly DataFieldSize bytes, which the base check has already confirmed are
			// present.
			var str = EndianBitConverter.Little.ToString(diverFrame.DataField, 0, DataFieldSize);

			DateTime date;
			// The invariant calendar's two-digit-year rule expands the year. Text that does not
			// match the format throws instead of returning a default date.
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
