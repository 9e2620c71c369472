/*
 * Abstract base for data logger commands. Each subclass supplies its code, data field size and
 * request type, and builds its own request frame. Subclasses then reuse this shared response
 * check, which rejects faulted frames, mismatched command strings and wrong data field lengths
 * before any payload is decoded.
 */
using System;
using ALTALIX.Diver.Interfaces;

namespace ALTALIX.Diver.Communication.DataLoggerCommands
{
	/// <summary>
	/// Base class for DataLogger commands
	/// </summary>
	public abstract class DataLoggerCommandBase : IDataLoggerCommand
	{
		public abstract string Name { get; }
		public abstract char CommandCode { get; }
		public abstract byte DataFieldSize { get; }
		public abstract DataLoggerType SupportedDataLoggerType { get; }
		public abstract RequestType RequestType { get; }
		public abstract DiverFrame CreateRequest(object parameter);

		public string DiverCommand
		{
			get
			{
				// The code is followed by the field size in uppercase hex, or by nothing when the
				// size is zero: 'D' with size 17 gives "D11", and 'M' with 64 gives "M40".
				return CommandCode.ToString() + (DataFieldSize == 0 ? "" : DataFieldSize.ToString("X"));
			}
		}
		public virtual object GetResponseData(DiverFrame diverFrame)
		{
			// The fault test runs before the code match, so a faulted reply throws this message
			// and not the mismatch one.
			if (diverFrame.DiverCommand == "F")
				throw new System.Exception("The response is \"Faulted\"");

			if (diverFrame.DiverCommand != DiverCommand)
			{
				throw new ArgumentException(
					string.Format("The Command code {0} does not match {1}",
						diverFrame.DiverCommand, DiverCommand));
			}

			if (DataFieldSize != 0 && diverFrame.DataField == null) { throw new Exception("DataField cannot be null"); }
			// A null data field counts as length zero, so a command with size zero accepts a
			// missing field.
			var dataFieldLength = diverFrame.DataField == null ? 0 : diverFrame.DataField.Length;
			if (dataFieldLength != DataFieldSize)
			{
				throw new Exception(
					string.Format("Expected data field size {0} and got {1}",
						DataFieldSize, dataFieldLength));
			}

			return diverFrame.DataField;
		}
	}
}
