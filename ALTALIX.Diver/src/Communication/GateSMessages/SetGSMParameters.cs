using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using ALTALIX.Diver.Utilities;

namespace ALTALIX.Diver.Communication.GateSMessages
{
	/// <summary>
	/// message implementation of opcode SetGSMParameters.
	/// </summary>
	public class SetGSMParameters : CommandModeMessage
	{
		public const ushort OPCODE = 7;

		/// <summary>
		/// Constructor of message SetGSMParameters. This is the default constructor which 
		/// clears the address, username, password and dns fields and sets the Bitmask for them.
		/// </summary>
		public SetGSMParameters()
			: base(OPCODE, new List<ParameterDefinition>())
		{
			var paramValues = new List<byte[]>()
			{
				new byte[30],
				new byte[30],
				new byte[30],
				new byte[4],
				new byte[4],
				new byte[2]
			};
			SetParameters(paramValues);
			BitMask = CommandParameter.First | CommandParameter.Second | CommandParameter.Third | CommandParameter.Fourth | CommandParameter.Fifth;
		}

        public SetGSMParameters(UInt16 pin)
            : base(OPCODE, new List<ParameterDefinition>())
        {
            var paramValues = new List<byte[]>()
			{
				new byte[30],
				new byte[30],
				new byte[30],
				new byte[4],
				new byte[4],
				EndianBitConverter.Little.GetBytes(pin)
			};
            SetParameters(paramValues);
            BitMask = CommandParameter.Sixth;
        }

		/// <summary>
		/// Constructor of message SetGSMParameters. This constructor
		/// sets the service centre address field and the pin.
		/// The other fields are cleared. All fields are marked in the BitMask.
		/// </summary>
		public SetGSMParameters(string address, UInt16 pin)
			: base(OPCODE, new List<ParameterDefinition>())
		{
			var paramValues = new List<byte[]>()
			{
				EndianBitConverter.Little.GetBytes(address.PadRight(30, '\0')),
				new byte[30],
				new byte[30],
				new byte[4],
				new byte[4],
				EndianBitConverter.Little.GetBytes(pin)
			};
			SetParameters(paramValues);
			BitMask = CommandParameter.First | CommandParameter.Second | CommandParameter.Third | CommandParameter.Fourth | CommandParameter.Fifth | CommandParameter.Sixth;
		}

		/// <summary>
		/// Constructor of message SetGSMParameters. This constructor
		/// sets these parameters: service centre address,
		/// username, password, dns1 and dns2 address.
		/// It also sets the BitMask.
		/// </summary>
		public SetGSMParameters(string address, string username,
									string password, IPAddress dns1,
									IPAddress dns2)
			: base(OPCODE, new List<ParameterDefinition>())
		{
			var paramValues = new List<byte[]>()
			{
				EndianBitConverter.Little.GetBytes(address.PadRight(30, '\0')),
				EndianBitConverter.Little.GetBytes(username.PadRight(30, '\0')),
				EndianBitConverter.Little.GetBytes(password.PadRight(30, '\0')),
				EndianBitConverter.Little.GetBytes(dns1.GetAddressBytes()),
				EndianBitConverter.Little.GetBytes(dns2.GetAddressBytes()),
				new byte[2]
			};
			SetParameters(paramValues);
			BitMask = CommandParameter.First | CommandParameter.Second | CommandParameter.Third | CommandParameter.Fourth | CommandParameter.Fifth;
		}

        public SetGSMParameters(string address, string username,
                                    string password, IPAddress dns1,
                                    IPAddress dns2, UInt16 pin)
            : base(OPCODE, new List<ParameterDefinition>())
        {
            var paramValues = new List<byte[]>()
			{
				EndianBitConverter.Little.GetBytes(address.PadRight(30, '\0')),
				EndianBitConverter.Little.GetBytes(username.PadRight(30, '\0')),
				EndianBitConverter.Little.GetBytes(password.PadRight(30, '\0')),
				EndianBitConverter.Little.GetBytes(dns1.GetAddressBytes()),
				EndianBitConverter.Little.GetBytes(dns2.GetAddressBytes()),
				EndianBitConverter.Little.GetBytes(pin)
			};
            SetParameters(paramValues);
            BitMask = CommandParameter.First | CommandParameter.Second | CommandParameter.Third | CommandParameter.Fourth | CommandParameter.Fifth | CommandParameter.Sixth;
        }
	}
}
