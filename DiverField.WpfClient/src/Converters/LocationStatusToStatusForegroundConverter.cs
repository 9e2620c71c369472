/*
 * Chooses the foreground brush for a location's status text from the connection state, the diver
 * number and an English result key. Brushes come from a style dictionary that is loaded once for
 * the whole type.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DiverField.WpfClient.Converters
{
	public class LocationStatusToStatusForegroundConverter : IMultiValueConverter
	{
		#region Fields

		private static readonly ResourceDictionary ResourceDictionary = (ResourceDictionary)Application.LoadComponent(new Uri(BrushResourceNames.StylesXamlPath, UriKind.Relative));

		#endregion

		#region Methods

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			bool isDiverConnected = (bool)values[0];
			string diverNumber = (string)values[1];
			string programResultEngString = (string)values[2];

			// Only these four exact keys count as a restart. Any other string, or null, does not.
			bool diverWasRestarted = programResultEngString == "DiverRestarted" ||
				programResultEngString == "DiverReplaced" ||
				programResultEngString == "DiverReprogrammed" ||
				programResultEngString == "DiverInstalled";

			// Connected, number "", "DiverInstalled" gives ready. Connected with number "12" gives
			// error. Disconnected with "DiverRestarted" still gives error, because the result
			// string is non-empty. Disconnected with a null result gives the hover brush.
			if (isDiverConnected && String.IsNullOrWhiteSpace(diverNumber) && diverWasRestarted)
				return ResourceDictionary[BrushResourceNames.ReadyForProcessingBrush];
			else if ((isDiverConnected && !String.IsNullOrWhiteSpace(diverNumber)) || !String.IsNullOrWhiteSpace(programResultEngString))
				return ResourceDictionary[BrushResourceNames.ErrorBrush];
			else
				return ResourceDictionary[BrushResourceNames.BackgroundHoverBrush];
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotImplementedException();

		#endregion
	}
}
