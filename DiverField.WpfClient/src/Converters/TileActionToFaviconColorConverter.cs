/*
 * Chooses the colour of a tile's icon from the connection state, the diver number, link activity
 * and an English result key. It returns the error brush when no link is being made and either a
 * "Not" result was recorded or the diver is connected. Otherwise it returns the background brush.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DiverField.WpfClient.Converters
{
	public class TileActionToFaviconColorConverter : IMultiValueConverter
	{
		#region Fields

		private static readonly ResourceDictionary ResourceDictionary = (ResourceDictionary)Application.LoadComponent(new Uri(BrushResourceNames.StylesXamlPath, UriKind.Relative));

		#endregion

		#region Methods

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			bool isConnected = (bool)values[0];
			string diverNumber = (string)values[1];
			bool isDiverMakingLink = (bool)values[2];
			string programResultEngString = (string)values[3];

			bool diverWasNotRestarted = programResultEngString == "DiverNotRestarted" ||
				programResultEngString == "DiverNotReplaced" ||
				programResultEngString == "DiverNotReprogrammed" ||
				programResultEngString == "DiverNotInstalled";

			// While a link is being made, both tests fail, so the background brush is returned
			// whatever the other values are. Example: "DiverNotInstalled" with no link gives
			// error.
			if (diverWasNotRestarted && !isDiverMakingLink)
				return ResourceDictionary[BrushResourceNames.ErrorBrush];
			else if ((isConnected && !isDiverMakingLink))
				return ResourceDictionary[BrushResourceNames.ErrorBrush];
			else
				return ResourceDictionary[BrushResourceNames.BackgroundBrush];
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotImplementedException();

		#endregion
	}
}
