/*
 * Visual styles a shown message can take: normal, error or success.
 */
namespace DiverField.WpfClient.Enums
{
	public enum MessageStyle
	{
		Normal,
		Error,
		Success
	}

}
