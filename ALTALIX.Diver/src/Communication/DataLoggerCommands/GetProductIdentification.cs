/*
 * Get command 'C' that sends no data. It splits the 20-character response at colons into three
 * parts and stores them in a ProductIdentification as an integer type, a trimmed name and a
 * trimmed software version.
 */
using System;
using ALTALIX.Diver.Interfaces;
using ALTALIX.Diver.Utilities;

namespace ALTALIX.Diver.Communication.DataLoggerCommands
{
	/// <summary>
	/// Get product identification from the IDiverDataLogger
	/// </summary>
	public class GetProductIdentification : DataLoggerCommandBase
	{
		#region - Properties -
		public override string Name
		{
			get { return "Get product identification"; }
		}

		public override char CommandCode
		{
			get { return 'C'; }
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
		
		public override object GetResponseData(DiverFrame diverFrame)
		{
			base.GetResponseData(diverFrame);

			var str = EndianBitConverter.Little.ToString(diverFrame.DataField, 0, diverFrame.DataField.Length);

			var sections = str.Split(':');
			// Exactly two colons are required, so a name or version that contains a colon makes
			// this throw.
			if (sections.Length != 3)
			{
				throw new Exception(
					string.Format("Invalid product identification format: `{0}`", str));
			}

			// int.Parse allows spaces around the type digits but throws on any other non-numeric
			// text.
			return new ProductIdentification()
			{
				Type = int.Parse(sections[0]),
				Name = sections[1].Trim(),
				SoftwareVersion = sections[2].Trim()
			};
		}

		/// <summary>
		/// Unlike the other Get commands, this one ignores any parameter instead of rejecting it.
		/// </summary>
		public override DiverFrame CreateRequest(object parameter)
		{
			return new DiverFrame(DiverCommand, null);
		}
		#endregion
	}

	/// <summary>
	/// Plain result holder that GetResponseData fills.
	/// </summary>
	public class ProductIdentification
	{
		public int Type { get; set; }
		public string Name { get; set; }
		public string SoftwareVersion { get; set; }
	}
}
