/*
 * Get command 'S' that reads a three-character sample rate of the form YXX and converts it to a
 * TimeSpan. Y is a unit letter and XX is a two-digit count.
 */
using System;
using ALTALIX.Diver.Interfaces;
using ALTALIX.Diver.Utilities;

namespace ALTALIX.Diver.Communication.DataLoggerCommands
{
	public class GetSampleRateCommand : DataLoggerCommandBase
	{
		#region - Properties -
		public override string Name
		{
			get { return "Gets the sample rate"; }
		}

		public override char CommandCode
		{
			get { return 'S'; }
		}

		public override byte DataFieldSize
		{
			get { return 3; }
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
			if (parameter != null) { throw new ArgumentException("No parameter can be set"); }

			return new DiverFrame(DiverCommand, null);
		}
		public override object GetResponseData(DiverFrame diverFrame)
		{
			base.GetResponseData(diverFrame);

			var str = EndianBitConverter.Little.ToString(diverFrame.DataField, 0, DataFieldSize);

			// The base check fixes the byte count at 3; this line checks the length of the decoded
			// text.
			if (str.Length != 3)
			{
				throw new Exception("TimeSpan should be formated as YXX and therefor of size 3");
			}

			var unitType = str[0];
			var numberStr = str.Substring(1);
			byte number = 0;
			// The two count characters must parse as a byte, or this throws.
			if (!byte.TryParse(numberStr, out number))
			{
				throw new Exception(
					string.Format("Unable to parse {0} to byte value", numberStr));
			}

			if (number >= 100)
			{
				throw new Exception(
					string.Format("The value {0} is not in range of TimeSpan (0-99 not)", number));
			}

			TimeSpan ts;
			// H, M and S mean hours, minutes and seconds, while T counts hundredths of a second:
			// "T25" gives 250 ms and "M15" gives 15 minutes.
			switch (unitType)
			{
				case 'H':
					ts = new TimeSpan(number, 0, 0);
					break;
				case 'M':
					ts = new TimeSpan(0, number, 0);
					break;
				case 'S':
					ts = new TimeSpan(0, 0, number);
					break;
				case 'T':
					ts = new TimeSpan(0, 0, 0, 0, number * 10);
					break;
				default:
					// Any other letter, including a lowercase one, throws.
					throw new Exception(
						string.Format("Unit type {0} is unkown", unitType));
			}

			return ts;
		}
		#endregion
	}
}
