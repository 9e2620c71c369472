/*
 * Frames logger commands as SOH, command text with '$' replaced by '%', STX, an optional
 * parameter, raw value bytes, ETX and a one-byte additive checksum taken from SOH onward. Each
 * Construct overload stores its inputs and then calls DoConstruct, which builds the string and
 * then works out the reply size, so ConstructedCommand and the length properties hold values only
 * after a Construct call. The reply size comes from the command text through GetPureDataLength,
 * and PureDataOffset places the data inside that reply. Static helpers recompute the checksum over
 * received buffers, including a variant that stops at the first ETX.
 */
using System;
using System.Text;

namespace DiverOffice.BL
{
	/// <summary>
	/// The class manipulates a character equipment command.
	/// The format of the character equipment command tb is shown below.
	/// <![CDATA[<SOH><STX><command text><variable><body><ETX><BCC>]]>
	/// </summary>
	public class LoggerCommand
	{
		#region (1) ASCII Control Codes

		private const char SOH = (char)0x01;
		private const char STX = (char)0x02;
		private const char ETX = (char)0x03;
		/// <summary>
		/// Modulus that keeps every checksum within one byte (0–255).
		/// </summary>
		private const ushort HEX100 = 0x100;
		private const byte BYTE_DATA_END = 0xFD;

		#endregion

		#region (2) Members

		private string m_commandText;
		private string m_commandParameter;
		private byte[] m_values;
		private int m_expectedCommandReturnedLength;
		private int m_pureDataLength;
		private string m_constructedCommand;

		#endregion

		#region (3) Constructors

		/// <summary>
		/// Constructs a command of Diver.
		/// (It's impossible to construct a command of Logger6 without command text.)
		/// </summary>
		public LoggerCommand() { }

		#endregion

		#region (4) Methods - Control

		public static int WaitTimeAfterWakeup
		{
			get { return 30; }
		}

		public static string WakeupCommand
		{
			get { return "W"; }
		}

		/// <summary>
		/// Constructs a command.
		/// </summary>
		private void DoConstruct()
		{
			ConstructCommand();
			CalculateExpectedDataLength();
		}

		#endregion

		#region (5) Properties

		public static byte DataEndByte
		{
			get { return BYTE_DATA_END; }
		}

		/// <summary>
		/// Returns error response as a byte array.
		/// response = 01h + F + STX + ETX + L
		/// </summary>
		public static byte[] ErrorResponse
		{
			get { return new byte[] { (byte)SOH, (byte)'F', (byte)STX, (byte)ETX, (byte)'L' }; }
		}

		private bool IsWriteWithOffsetAndBytes()
		{
			// Only the three-argument Construct can make this true; the shorter overloads set an
			// empty array, so the parameter then never counts toward the reply length.
			return m_values.Length != 0;
		}

		#endregion

		#region (6) Methods - Construction

		/// <summary>
		/// Constructs a command with command text only.
		/// </summary>
		public bool Construct(string strCommandText)
		{
			return Construct(strCommandText, "");
		}

		/// <summary>
		/// Constructs a command with command text and parameter only.
		/// </summary>
		public bool Construct(string strCommandText, string strCommandParameter)
		{
			m_commandText = strCommandText;
			m_commandParameter = strCommandParameter;
			m_values = new byte[0];
			DoConstruct();
			return true;
		}

		/// <summary>
		/// Constructs a command for Diver.
		/// </summary>
		public bool Construct(string strCommandText,
							  string strCommandParameter,
							  byte[] byteValues)
		{
			m_commandText = strCommandText;
			m_commandParameter = strCommandParameter;
			m_values = byteValues;
			DoConstruct();
			return true;
		}

		public string ConstructedCommand
		{
			get { return m_constructedCommand; }
		}

		public int ExpectedDataLength
		{
			get { return m_expectedCommandReturnedLength; }
		}

		public int PureDataLength
		{
			get { return m_pureDataLength; }
		}

		public int PureDataOffset
		{
			// The last two reply bytes are ETX and BCC, so data ends just before them; for "R10"
			// with no values the expected length is 23 and the pure length is 16, giving an offset
			// of 5.
			get { return m_expectedCommandReturnedLength - m_pureDataLength - 2; }
		}

		/// <summary>
		/// Constructs a command.
		/// </summary>
		private void ConstructCommand()
		{
			StringBuilder strb = new StringBuilder();

			strb.Append(SOH);						// append SOH
			// Only the sent text is changed; length calculations still read the unreplaced
			// m_commandText, so "$" commands get 8 data bytes while "%" goes on the wire.
			strb.Append(m_commandText.Replace("$", "%"));	// append command text
			strb.Append(STX);						// append STX

			// append command parameter if any
			if (m_commandParameter != "")
			{
				strb.Append(m_commandParameter);
			}

			// append variable data
			foreach (byte anByte in m_values)
			{
				// Each byte becomes the char with the same code, so the checksum sums the original
				// byte values.
				strb.Append(Convert.ToChar(anByte));
			}

			strb.Append(ETX);						// append ETX
			// The checksum is taken before it is appended, so it covers SOH through ETX only.
			strb.Append((char)CalculateBCC(strb.ToString()));			// append BCC

			m_constructedCommand = strb.ToString();
		}

		#endregion

		#region (7) Methods - Info

		/// <summary>
		/// Calculates the BCC value for a command.
		/// </summary>
		public static ushort CalculateBCC(ushort nCheckSum)
		{
			// Reduces a running sum to one byte, e.g. 0x1A3 becomes 0xA3.
			return (ushort)(nCheckSum % HEX100);
		}

		/// <summary>
		/// Calculates the BCC value for a command.
		/// </summary>
		public static ushort CalculateBCC(string strInfor)
		{
			ushort nCheckSum = 0;
			// Characters before the first SOH are ignored; a string without SOH yields 0.
			int firstIndex = strInfor.IndexOf(SOH);
			if (firstIndex == -1)
			{
				return 0;
			}
			for (int i = firstIndex; i < strInfor.Length; i++)
			{
				nCheckSum += (ushort)strInfor[i];
				// Reducing after each addition gives the same result as taking the full sum modulo
				// 256.
				nCheckSum %= HEX100;
			}
			return nCheckSum;
		}

		/// <summary>
		/// Calculates the BCC value for a command.
		/// </summary>
		public static ushort CalculateBCC(byte[] byteInfor, int size)
		{
			ushort nCheckSum = 0;
			// size is an exclusive end index counted from the start of the array, not a count from
			// SOH.
			int firstIndex = Array.IndexOf(byteInfor, (byte)SOH);
			if (firstIndex == -1)
			{
				return 0;
			}
			for (int i = firstIndex; i < size; i++)
			{
				nCheckSum += byteInfor[i];
				nCheckSum %= HEX100;
			}
			return nCheckSum;
		}

		/// <summary>
		/// Calculates the BCC value for a command by a workaround.
		/// After calculating the BCC value, it's possible to find out where
		/// the collect ETX is in the received buffer. This function is to
		/// work around a bug found in the diver and mini-diver communication protocol.
		/// </summary>
		public static ushort CalculateWorkAroundBCC(byte[] byteInfor, out int extPosition)
		{
			ushort nCheckSum = 0;
			int maxLen = byteInfor.Length;
			int len = maxLen;
			int firstIndex = Array.IndexOf(byteInfor, (byte)SOH);
			if (firstIndex == -1)
			{
				extPosition = maxLen;
				return 0;
			}
			for (int i = firstIndex; i < maxLen; i++)
			{
				nCheckSum += byteInfor[i];
				nCheckSum %= HEX100;
				// The ETX byte is added before stopping, and its index becomes extPosition;
				// without an ETX the whole buffer is summed and extPosition is the buffer length.
				if (ETX == byteInfor[i])
				{
					len = i;
					break;
				}
			}
			extPosition = len;
			return nCheckSum;
		}

		/// <summary>
		/// Calculates expected command returned length.
		/// </summary>
		private void CalculateExpectedDataLength()
		{
			// Four framing bytes (SOH, STX, ETX, BCC) are added to the command text length.
			int nExpectedLength = 4;

			// see III-6-(1) of the technical document,
			// you can see the calculation of the length has been widely used.
			nExpectedLength = nExpectedLength + m_commandText.Length;

			if (IsWriteWithOffsetAndBytes())
			{
				// The parameter length is added only when value bytes were supplied.
				nExpectedLength += m_commandParameter.Length;
			}

			m_pureDataLength = GetPureDataLength(m_commandText);
			m_expectedCommandReturnedLength = m_pureDataLength + nExpectedLength;
		}

		/// <summary>
		/// Returns the pure data length.
		/// </summary>
		public static int GetPureDataLength(string strCommand)
		{
			// One-character commands expect no data; "M00" (any case) expects 256. Otherwise a
			// leading '%' gives 5 and '$' gives 8. Every other command reads the characters after
			// the first as hex, e.g. "R10" gives 16.
			switch (strCommand.Length)
			{
				case 1:			/* ACK */
					return 0;

				case 3:
					if (strCommand.Substring(0, 3).ToUpper() == "M00")
						return 256;
					if (strCommand.Substring(0, 1) == "%")
						return 5;
					if (strCommand.Substring(0, 1) == "$")
						return 8;
					break;
			}
			return Convert.ToInt32(strCommand.Substring(1), 16);
		}

		#endregion
	}
}
