/*
 * Central list of the relative path to the shared style dictionary and the brush keys it should
 * contain, so that every converter looks up the same brushes by constant instead of by a repeated
 * literal.
 */
namespace DiverField.WpfClient.Converters
{
	public static class BrushResourceNames
	{
		/// <summary>
		/// Relative URI that each converter passes to Application.LoadComponent.
		/// </summary>
		public const string StylesXamlPath = @"\Dictionaries\Styles.xaml";

		public const string PrimaryBrush = "PrimaryBrush";
		public const string PrimaryBrush2 = "PrimaryBrush2";
		public const string TextBrush = "TextBrush";
		public const string AlternateTextBrush = "AlternateTextBrush";
		public const string BackgroundBrush = "BackgroundBrush";
		public const string BackgroundHoverBrush = "BackgroundHoverBrush";
		public const string ErrorBrush = "ErrorBrush";
		public const string ReadyForProcessingBrush = "ReadyForProcessingBrush";
		public const string ProcessedBrush = "ProcessedBrush";
		public const string HeaderTextBrush = "HeaderTextBrush";
		public const string DisabledButtonBrush = "DisabledButtonBrush";
	}
}
