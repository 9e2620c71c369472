/*
 * Filter choices for a list of monitoring points, with All as zero.
 */
namespace DiverField.WpfClient.Enums
{
	public enum MonitoringPointsFilter
	{
		All = 0,
		Todo,
		Ok,
		Error,
		ReplaceExistingDiver,
		InstallNewDiver,
	}
}
