/*
 * Downloads data from a Logger in one of two ways. One uses a chosen Baudrate and returns an
 * awaited DownloadResult. The other uses a monitored BLE device: DownloadBLE returns nothing, and
 * completion arrives through BluetoothDownloadCompleted.
 */
using DiverField.BLECommunicator;

using DiverField.Core.Services;

using DiverOffice.BL;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace DiverField.WpfClient.Services
{
	public interface IDataDownloader
	{
		Task<DownloadResult> Download(Logger logger, DownloadContext context, CancellationToken cancellationToken, Baudrate baudrate);
		void DownloadBLE(Logger logger, DownloadContext context, CancellationToken cancellationToken, BLEDeviceMonitor device);

		event EventHandler<BLEDownloadCompletedEventArgs> BluetoothDownloadCompleted;
	}
}
