/*
 * Get command 'F' whose 36-character response is cut at fixed offsets into a
 * SerialNumberInformation. Its command string is "F24", so it does not clash with the base class's
 * "F" fault test.
 */
using System;
using ALTALIX.Diver.Devices;
using ALTALIX.Diver.Interfaces;
using ALTALIX.Diver.Utilities;

namespace ALTALIX.Diver.Communication.DataLoggerCommands
{
	public class GetSerialNumberInformationCommand : DataLoggerCommandBase
	{
		#region - Properties -
		public override string Name
		{
			get { return "Get the serial number information"; }
		}

		public override char CommandCode
		{
			get { return 'F'; }
		}

		public override byte DataFieldSize
		{
			get { return 36; }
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

			var str = EndianBitConverter.Little.ToString(diverFrame.DataField, 0, diverFrame.DataField.Length);

			DataLoggerSerieType type;
			// Characters 13 and 14 are parsed as a DataLoggerSerieType name or number. An
			// unmatched value falls back to Unknown instead of throwing.
			if (!Enum.TryParse(str.Substring(13, 2), out type))
			{
				type = DataLoggerSerieType.Unknown;
			}

			// Characters 2-3 hold the battery capacity, 5-9 the serial number and 11-12 the
			// channel count. int.Parse throws on non-digits, unlike the lenient series-type parse.
			return new SerialNumberInformation()
			{
				BatteryCapacity = int.Parse(str.Substring(2, 2)),
				SerialNumber = str.Substring(5, 5),
				Channels = int.Parse(str.Substring(11, 2)),
				Type = type
			};
		}
		#endregion
	}

	/// <summary>
	/// Result holder that GetResponseData fills.
	/// </summary>
	public class SerialNumberInformation
	{
		public int BatteryCapacity { get; set; }
		public string SerialNumber { get; set; }
		public int Channels { get; set; }
		public DataLoggerSerieType Type { get; set; }
	}
}
