// Stand-in for FontAwesome5 (WPF icon package, not served): only the icon values that
// DiverField.WpfClient's LocationStatusToFaviconConverter returns. No icon font is drawn.
namespace FontAwesome5
{
	public enum EFontAwesomeIcon
	{
		Solid_CheckCircle,
		Solid_ExclamationCircle
	}
}
