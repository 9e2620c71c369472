/*
 * Builds the opcode 4 command-mode message that sets radio parameters on a DiverGate. It has seven
 * slots in fixed order: channel (1 byte), network id (2 bytes), old key and new key (16 bytes
 * each), then wake-up session, communication session and slot durations (1 byte each). Every
 * constructor fills all seven slots, zero-filling the ones it does not set, and BitMask marks
 * which of them the message carries. Some values are also kept in the private nullable fields, so
 * Execute can copy the session durations onto the gateway after a successful response.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ALTALIX.Diver.Devices;
using ALTALIX.Diver.Utilities;

namespace ALTALIX.Diver.Communication.GateSMessages
{
	/// <summary>
	/// message implementation of opcode SetSRParameters.
	/// </summary>
	public class SetSRParameters : CommandModeMessage
	{
		public const ushort OPCODE = 4;
		/// <summary>
		/// Null means the chosen constructor did not set the value. Execute reads only the two
		/// session durations.
		/// </summary>
		private byte? channel { get; set; }
		private UInt16? networkId { get; set; }
		private byte? wakupSessionDuration { get; set; }
		private byte? commSessionDuration { get; set; }
		private byte? commSlotDuration { get; set; }

		/// <summary>
		/// Marks only the network id, whose two bytes are little-endian: 0x1234 is sent as 34 12.
		/// </summary>
		public SetSRParameters(UInt16 networkId)
            : base(OPCODE, new List<ParameterDefinition>())
		{
			var paramValues = new List<byte[]>()
				{
					new byte[1],
					EndianBitConverter.Little.GetBytes(networkId),
					new byte[16],
					new byte[16],
					new byte[1],
					new byte[1],
					new byte[1]
				};
			SetParameters(paramValues);
			BitMask = CommandParameter.Second;

			this.networkId = networkId;
		}
		/// <summary>
		/// Passes null keys, so no key change is requested and only the channel and network id are
		/// marked.
		/// </summary>
		public SetSRParameters(UInt16 networkId, byte channel)
			: this(networkId, channel, null, null) { }

		public SetSRParameters(UInt16 networkId, byte channel, string oldKey, string newKey)
            : base(OPCODE, new List<ParameterDefinition>())
		{
			bool enableKeyChange = false;
			byte[] bufOldkey = new byte[16];
			byte[] bufNewkey = new byte[16];
			byte[] encryptionField;

			// Keys are optional as a pair; giving just one of them throws.
			if (oldKey != null || newKey != null)
			{
				if (oldKey == null || newKey == null)
				{
					throw new ArgumentException("Both keys should be set in order to change them");
				}

				// The limit is counted in characters. ASCII encodes one byte per character, so at
				// most 16 bytes are copied.
				if (oldKey.Length > 16)
				{
					throw new ArgumentException(
						string.Format("Key lengths can max be {0}",
							16), "Old Key");
				}
				if (newKey.Length > 16)
				{
					throw new ArgumentException(
						string.Format("Key lengths can max be {0}",
							16), "New Key");
				}

				encryptionField = Encoding.ASCII.GetBytes(oldKey);
				// A shorter key is copied to the start of its zeroed 16-byte buffer: a
				// 10-character key leaves 6 trailing zero bytes.
				Buffer.BlockCopy(encryptionField, 0, bufOldkey, 0, encryptionField.Length);

				encryptionField = Encoding.ASCII.GetBytes(newKey);
				Buffer.BlockCopy(encryptionField, 0, bufNewkey, 0, encryptionField.Length);

				enableKeyChange = true;
			}

			var paramValues = new List<byte[]>()
			{
				new byte[]{channel},
				EndianBitConverter.Little.GetBytes(networkId),
				bufOldkey,
				bufNewkey,
				new byte[1],
				new byte[1],
				new byte[1]
			};
			SetParameters(paramValues);
			BitMask = CommandParameter.First | CommandParameter.Second;

			// The key slots are marked only when both keys were given; otherwise the zeroed
			// buffers are sent unmarked.
			if (enableKeyChange) { BitMask |= CommandParameter.Third | CommandParameter.Fourth; }

			this.networkId = networkId;
		}

		/// <summary>
		/// Marks only the three duration slots; the channel, network id and keys are zero-filled
		/// and left unmarked.
		/// </summary>
		public SetSRParameters(byte wakeupSessionDuration,
							   byte commSessionDuration, byte commSlotDuration)
            : base(OPCODE, new List<ParameterDefinition>())
		{
			var paramValues = new List<byte[]>()
				{
					new byte[1],
					new byte[2],
					new byte[16],
					new byte[16],
					new byte[]{wakeupSessionDuration},
					new byte[]{commSessionDuration},
					new byte[]{commSlotDuration}
				};
			SetParameters(paramValues);
			BitMask = CommandParameter.Fifth | CommandParameter.Sixth | CommandParameter.Seventh;

			this.wakupSessionDuration = wakeupSessionDuration;
			this.commSessionDuration = commSessionDuration;
			this.commSlotDuration = commSlotDuration;
		}
		/// <summary>
		/// Marks all seven slots. The key arrays are used exactly as passed, with no ASCII
		/// conversion or padding, so the caller supplies their bytes directly.
		/// </summary>
		public SetSRParameters(byte channel, UInt16 networkId,
							   byte[] oldKey, byte[] newKey,
							   byte wakeupSessionDuration,
							   byte commSessionDuration, byte commSlotDuration)
            : base(OPCODE, new List<ParameterDefinition>())
		{
			var paramValues = new List<byte[]>()
				{
					new byte[]{channel},
					EndianBitConverter.Little.GetBytes(networkId),
					oldKey,
					newKey,
					new byte[]{wakeupSessionDuration},
					new byte[]{commSessionDuration},
					new byte[]{commSlotDuration}
				};
			SetParameters(paramValues);
			BitMask = CommandParameter.First | CommandParameter.Second | CommandParameter.Third | CommandParameter.Fourth | CommandParameter.Fifth | CommandParameter.Sixth | CommandParameter.Seventh;

			this.channel = channel;
			this.networkId = networkId;
			this.wakupSessionDuration = wakeupSessionDuration;
			this.commSessionDuration = commSessionDuration;
			this.commSlotDuration = commSlotDuration;
		}

		/// <summary>
		/// Like the full constructor, except that the key slots are zero-filled and left unmarked.
		/// </summary>
		public SetSRParameters(byte channel, UInt16 networkId,
							   byte wakeupSessionDuration,
							   byte commSessionDuration, byte commSlotDuration)
            : base(OPCODE, new List<ParameterDefinition>())
		{
			var paramValues = new List<byte[]>()
				{
					new byte[]{channel},
					EndianBitConverter.Little.GetBytes(networkId),
					new byte[16],
					new byte[16],
					new byte[]{wakeupSessionDuration},
					new byte[]{commSessionDuration},
					new byte[]{commSlotDuration}
				};
			SetParameters(paramValues);
			BitMask = CommandParameter.First | CommandParameter.Second | CommandParameter.Fifth | CommandParameter.Sixth | CommandParameter.Seventh;

			this.channel = channel;
			this.networkId = networkId;
			this.wakupSessionDuration = wakeupSessionDuration;
			this.commSessionDuration = commSessionDuration;
			this.commSlotDuration = commSlotDuration;
		}

		/// <summary>
		/// Runs the base Execute, then, only if ResponseStatus is Succes, copies whichever session
		/// durations were set onto the gateway. The slot duration, channel and network id are not
		/// copied.
		/// </summary>
		public override void Execute(DiverGate gateway)
		{
			base.Execute(gateway);

			if (this.ResponseStatus == ALTALIX.Diver.Communication.ResponseStatus.Succes)
			{
				if (commSessionDuration.HasValue)
					gateway.CommSessionDuration = commSessionDuration.Value;

				if (wakupSessionDuration.HasValue)
					gateway.WakeupSessionDuration = wakupSessionDuration.Value;
			}
		}
	}
}
