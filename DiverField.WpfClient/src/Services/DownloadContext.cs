/*
 * Inputs shared by a download: the target data series, a progress callback, application settings
 * and the project folder.
 */
using System;
using DiverField.Core.Domain;

namespace DiverField.WpfClient.Services
{
	public class DownloadContext
	{
		public DataSeries DataSeries { get; set; }
		public Func<int, bool> ProgressNotify { get; set; }
		public ApplicationSettings Settings { get; set; }
		public string CurrentProjectFolder { get; set; }
	}
}
