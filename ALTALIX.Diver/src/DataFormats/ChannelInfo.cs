using System.Globalization;
using System.Runtime.InteropServices;
using ALTALIX.Diver.Utilities;

namespace ALTALIX.Diver.DataFormats
{
	/// <summary>
	/// The <see cref="ChannelInfo"/> is an unmanaged struct handling pressure transducer and
	/// temperature sensor raw data
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct ChannelInfo
	{
		/// <summary>
		/// Serial Number of Hydro TD or Air TD (ASCII)
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
		[Endian(Endianness.LittleEndian)]
		private string identificationCode;

		/// <summary>
		/// Reference (ASCII)
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 10)]
		[Endian(Endianness.LittleEndian)]
		private string reference;

		/// <summary>
		/// Reference Unit (ASCII)
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
		[Endian(Endianness.LittleEndian)]
		private string referenceUnit;

		/// <summary>
		/// Range (ASCII)
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 10)]
		[Endian(Endianness.LittleEndian)]
		private string range;

		/// <summary>
		/// Range Unit (ASCII)
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
		[Endian(Endianness.LittleEndian)]
		private string rangeUnit;

		/// <summary>
		/// Backup One (ASCII)
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 10)]
		[Endian(Endianness.LittleEndian)]
		private string backupOne;

		/// <summary>
		/// Backup One Unit (ASCII)
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
		[Endian(Endianness.LittleEndian)]
		private string backupOneUnit;

		/// <summary>
		/// Backup Two (ASCII)
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 10)]
		[Endian(Endianness.LittleEndian)]
		private string backupTwo;

		/// <summary>
		/// Backup Two Unit (ASCII)
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
		[Endian(Endianness.LittleEndian)]
		private string backupTwoUnit;

		/// <summary>
		/// Gets the Serial Number of Hydro TD or Air TD  (ASCII)
		/// </summary>
		public string IdentificationCode
		{
			get { return this.identificationCode.Trim(); }
		}

		/// <summary>
		/// Gets the Reference (ASCII)
		/// </summary>
		public decimal Reference
		{
			get { return decimal.Parse(this.reference, CultureInfo.InvariantCulture); }
		}

		/// <summary>
		/// Gets the Reference Unit (ASCII)
		/// </summary>
		public string ReferenceUnit
		{
			get { return this.referenceUnit.Trim(); }
		}

		/// <summary>
		/// Gets the Range (ASCII)
		/// </summary>
		public decimal Range
		{
			get { return decimal.Parse(this.range, CultureInfo.InvariantCulture); }
		}

		/// <summary>
		/// Gets the Range Unit (ASCII)
		/// </summary>
		public string RangeUnit
		{
			get { return this.rangeUnit.Trim(); }
		}

		/// <summary>
		/// Gets the Backup One (ASCII)
		/// </summary>
		public decimal BackupOne
		{
			get { return decimal.Parse(this.backupOne, CultureInfo.InvariantCulture); }
		}

		/// <summary>
		/// Gets the Backup One Unit (ASCII)
		/// </summary>
		public string BackupOneUnit
		{
			get { return this.backupOneUnit.Trim(); }
		}

		/// <summary>
		/// Gets the Backup Two (ASCII)
		/// </summary>
		public decimal BackupTwo
		{
			get { return decimal.Parse(this.backupTwo, CultureInfo.InvariantCulture); }
		}

		/// <summary>
		/// Gets the Backup Two Unit (ASCII)
		/// </summary>
		public string BackupTwoUnit
		{
			get { return this.backupTwoUnit.Trim(); }
		}
	}
}
