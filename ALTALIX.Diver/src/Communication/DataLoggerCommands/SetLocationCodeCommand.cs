/*
 * Set command 'L' that writes a location code of up to 20 characters, space-padded to the fixed
 * 20-byte field. It returns the echoed code with its trailing spaces removed.
 */
using System;
using ALTALIX.Diver.Interfaces;
using ALTALIX.Diver.Utilities;

namespace ALTALIX.Diver.Communication.DataLoggerCommands
{
	public class SetLocationCodeCommand : DataLoggerCommandBase
	{
		#region - Properties -
		public override string Name
		{
			get { return "Set Location Code"; }
		}

		public override char CommandCode
		{
			get { return 'L'; }
		}

		public override byte DataFieldSize
		{
			get { return 20; }
		}

		public override DataLoggerType SupportedDataLoggerType
		{
			get { return DataLoggerType.Diver; }
		}

		public override RequestType RequestType
		{
			get { return RequestType.Set; }
		}
		#endregion

		#region - Methods -
		public override DiverFrame CreateRequest(object parameter)
		{
			if (parameter == null) { throw new ArgumentNullException("Parameter"); }
			if (!(parameter is string)) { throw new ArgumentException("Parameter should be a string"); }

			var str = parameter as string;
			// A code longer than 20 characters throws instead of being cut. An empty string is
			// allowed and sends 20 spaces.
			if (str.Length > 20)
			{
				throw new ArgumentException(
					string.Format("Max length of the location code is 20 not {0}", str.Length));
			}

			return new DiverFrame(DiverCommand, EndianBitConverter.Little.GetBytes(str.PadRight(20, ' ')));
		}
		public override object GetResponseData(DiverFrame diverFrame)
		{
			base.GetResponseData(diverFrame);

			// Trailing spaces are stripped, so a code that itself ended in spaces comes back
			// shorter than it was sent.
			return EndianBitConverter.Little.ToString(diverFrame.DataField, 0, DataFieldSize).TrimEnd(' ');
		}
		#endregion
	}
}
