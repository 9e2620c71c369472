/*
 * Get command 'M' that requests one 64-byte memory block by block number and returns the
 * response's 64 data bytes.
 */
using System;
using ALTALIX.Diver.Interfaces;
using ALTALIX.Diver.Utilities;

namespace ALTALIX.Diver.Communication.DataLoggerCommands
{
	public class GetMemoryBlockCommand : DataLoggerCommandBase
	{
		#region - Properties -
		public override string Name
		{
			get { return "Get memory block"; }
		}

		public override char CommandCode
		{
			get { return 'M'; }
		}

		public override byte DataFieldSize
		{
			get { return 64; }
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
			if (parameter == null) { throw new ArgumentNullException("Parameter"); }
			// Only a boxed ushort passes, so an int holding the same value is rejected.
			if (!(parameter is UInt16)) { throw new ArgumentException("Parameter must be of type ushort", "Parameter"); }

			// The block number times 64 gives a byte address, written in uppercase hex and
			// left-padded to five characters: block 3 gives 192 = 0xC0, sent as "000C0". PadLeft
			// never truncates, so addresses above 0xFFFFF produce six characters.
			return new DiverFrame(DiverCommand,
				EndianBitConverter.Little.GetBytes(
				(((ushort)parameter * 64).ToString("X").PadLeft(5, '0'))));
		}
		public override object GetResponseData(DiverFrame diverFrame)
		{
			base.GetResponseData(diverFrame);

			return EndianBitConverter.Little.GetBytes(diverFrame.DataField);
		}
		#endregion
	}
}
