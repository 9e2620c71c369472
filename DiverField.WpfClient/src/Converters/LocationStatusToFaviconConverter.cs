/*
 * Chooses the Font Awesome icon for a location from the same four bound values and ready rule as
 * the colour converter. The ready case gets a check circle and every other case gets an
 * exclamation circle.
 */
using DiverField.Core.Domain;
using System;
using System.Globalization;
using System.Windows.Data;

namespace DiverField.WpfClient.Converters
{
	public class LocationStatusToFaviconConverter : IMultiValueConverter
	{
		#region Methods

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// The values must come in this exact order and type, or the casts throw.
			bool isDiverConnected = (bool)values[0];
			string diverNumber = (string)values[1];
			ActionsEnum actionRequested = (ActionsEnum)values[2];
			bool isDiverMakingLink = (bool)values[3];

			bool isOnProcess = isDiverConnected && String.IsNullOrWhiteSpace(diverNumber)
				&& ((actionRequested == ActionsEnum.None && isDiverMakingLink == false) || (actionRequested != ActionsEnum.None && isDiverMakingLink == true));
			if (isOnProcess)
				return FontAwesome5.EFontAwesomeIcon.Solid_CheckCircle;
			else if (isDiverConnected && !String.IsNullOrWhiteSpace(diverNumber))
				return FontAwesome5.EFontAwesomeIcon.Solid_ExclamationCircle;
			else
				return FontAwesome5.EFontAwesomeIcon.Solid_ExclamationCircle;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotImplementedException();

		#endregion
	}
}
