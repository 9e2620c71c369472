/*
 * Get command '#' (command string "#14") that sends no data and returns the 20-byte status field
 * as a raw string with no further decoding.
 */
using System;
using ALTALIX.Diver.Interfaces;
using ALTALIX.Diver.Utilities;

namespace ALTALIX.Diver.Communication.DataLoggerCommands
{
	public class GetStatusCommand : DataLoggerCommandBase
	{
		#region - Properties -
		public override string Name
		{
			get { return "Gets the status"; }
		}

		public override char CommandCode
		{
			get { return '#'; }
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

			// Decodes the whole field, which the base check has fixed at 20 bytes.
			return EndianBitConverter.Little.ToString(diverFrame.DataField, 0, diverFrame.DataField.Length);
		}
		#endregion
	}
}
