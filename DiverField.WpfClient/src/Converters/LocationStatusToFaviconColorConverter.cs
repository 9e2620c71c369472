/*
 * Chooses the colour of a location's status icon from four bound values. The ready brush is used
 * only when a diver is connected, has no number yet, and the requested action matches whether a
 * link is being made. Every other case gets the error brush. Brushes come from a style dictionary
 * that is loaded once for the whole type.
 */
using DiverField.Core.Domain;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Application = System.Windows.Application;

namespace DiverField.WpfClient.Converters
{
	public class LocationStatusToFaviconColorConverter : IMultiValueConverter
	{
		#region Fields

		private static readonly ResourceDictionary ResourceDictionary = (ResourceDictionary)Application.LoadComponent(new Uri(BrushResourceNames.StylesXamlPath, UriKind.Relative));

		#endregion

		#region Methods

		/// <summary>
		/// Binding order is connected (bool), diver number (string), action (ActionsEnum), making
		/// link (bool). A value of any other type, such as an unset binding value, makes a cast
		/// throw.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			bool isDiverPhisicalyConnected = (bool)values[0];
			string diverNumber = (string)values[1];
			ActionsEnum actionRequested = (ActionsEnum)values[2];
			bool isDiverMakingLink = (bool)values[3];

			// Example: connected, number "", action None, no link gives ready. The same values
			// with a link in progress give error.
			bool isOnProcess = isDiverPhisicalyConnected && string.IsNullOrWhiteSpace(diverNumber)
				&& ((actionRequested == ActionsEnum.None && isDiverMakingLink == false) || (actionRequested != ActionsEnum.None && isDiverMakingLink == true));
			return isOnProcess ? ResourceDictionary[BrushResourceNames.ReadyForProcessingBrush] : ResourceDictionary[BrushResourceNames.ErrorBrush];
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotImplementedException();

		#endregion
	}
}
