/*
 * Builds the opcode 38 message that sets a DiverGate wake-up start time and repeat interval. It
 * has six slots: day, month, two-digit year, hour and minute as single bytes, and the interval in
 * whole minutes as a little-endian UInt16. The constructors differ in which slots BitMask marks:
 * start and interval, start only, or interval only.
 */
using System;
using System.Collections.Generic;
using ALTALIX.Diver.Utilities;

namespace ALTALIX.Diver.Communication.GateSMessages
{
	/// <summary>
	/// message implementation of opcode SetWakeupParameters.
	/// </summary>
	public class SetWakeupParameters : CommandModeMessage
	{
		public const ushort OPCODE = 38;

		/// <summary>
		/// The (UInt16) cast drops fractional minutes, so 90.5 minutes is sent as 90; intervals
		/// above 65535 minutes do not fit.
		/// </summary>
		public SetWakeupParameters(DateTime startTime, TimeSpan interval)
            : base(OPCODE, new List<ParameterDefinition>())
		{
			// The year is stored as an offset from 2000 and seconds are dropped. For years before
			// 2000 or after 2255, the byte cast wraps.
			var paramValues = new List<byte[]>()
			{
				new byte[]{(byte)startTime.Day},
				new byte[]{(byte)startTime.Month},
				new byte[]{(byte)(startTime.Year - 2000)},
				new byte[]{(byte)startTime.Hour},
				new byte[]{(byte)startTime.Minute},
				EndianBitConverter.Little.GetBytes((UInt16)interval.TotalMinutes)
			};
			SetParameters(paramValues);
			BitMask = CommandParameter.First | CommandParameter.Second | CommandParameter.Third | CommandParameter.Fourth | CommandParameter.Fifth | CommandParameter.Sixth;
		}

		public SetWakeupParameters(DateTime startTime)
            : base(OPCODE, new List<ParameterDefinition>())
		{
			// The interval slot is sent as zero but left unmarked, so only the start time is
			// flagged.
			var paramValues = new List<byte[]>()
			{
				new byte[]{(byte)startTime.Day},
				new byte[]{(byte)startTime.Month},
				new byte[]{(byte)(startTime.Year - 2000)},
				new byte[]{(byte)startTime.Hour},
				new byte[]{(byte)startTime.Minute},
				EndianBitConverter.Little.GetBytes((UInt16)0)
			};
			SetParameters(paramValues);
			BitMask = CommandParameter.First | CommandParameter.Second | CommandParameter.Third | CommandParameter.Fourth | CommandParameter.Fifth;
		}

		public SetWakeupParameters(TimeSpan interval)
            : base(OPCODE, new List<ParameterDefinition>())
		{
			// The five date and time slots are zero-filled and only the interval is marked.
			var paramValues = new List<byte[]>()
			{
				new byte[1],
				new byte[1],
				new byte[1],
				new byte[1],
				new byte[1],
				EndianBitConverter.Little.GetBytes((UInt16)interval.TotalMinutes)
			};
			SetParameters(paramValues);
			BitMask = CommandParameter.Sixth;
		}
	}
}
