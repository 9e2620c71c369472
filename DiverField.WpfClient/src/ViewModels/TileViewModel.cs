/*
 * Tile view model for one location. On selection it records that location as the current location
 * in ApplicationContext and opens MonitoringPointViewModel read-only through the shell. A Yes/No
 * confirmation comes first when the location is unprocessed and its action is to install or
 * replace a diver.
 */
using Caliburn.Micro;
using DiverField.Core;
using DiverField.Core.Domain;
using DiverField.WpfClient.Enums;
using NLog;
using System;
using DiverField.WpfClient.Extensions;
using DiverOffice.BL;
using DiverField.WpfClient.Properties;
using LogManager = NLog.LogManager;

namespace DiverField.WpfClient.ViewModels
{
    public class TileViewModel : PropertyChangedBase
    {
        private static readonly NLog.Logger Log = LogManager.GetCurrentClassLogger();
        private readonly ApplicationContext _applicationContext;
        private readonly IShell _shell;

        public TileViewModel(LocationViewModel location, ApplicationContext applicationContext, IShell shell)
        {
            _applicationContext = applicationContext;
            _shell = shell;
            Location = location;
        }

        public LocationViewModel Location { get; set; }

        /// <summary>
        /// The location comes from the tile argument, not from this instance. CurrentLocation is
        /// set before any prompt, so it stays changed even when the user answers No.
        /// </summary>
        public void ShowMonitoringPointData(TileViewModel tile)
        {
            var loc = tile.Location;

            _applicationContext.CurrentLocation = loc;

            // Confirmation is asked only for unprocessed locations whose action is InstallNewDiver
            // or ReplaceExistingDiver. All other cases open the view directly.
            if (!loc.IsProcessed && (loc.ActionDiver == ActionsEnum.InstallNewDiver ||
                                     loc.ActionDiver == ActionsEnum.ReplaceExistingDiver))
            {
                _shell.ShowMessage(new Message
                {
                    ShowCancel = true,
                    CancelText = Resources.No,
                    OkText = Resources.Yes,
                    Title = Resources.ContinueToMonitoringPointViewMessage_Title,
                    Text = Resources.ContinueToMonitoringPointViewMessage_Text,
                    Style = MessageStyle.Normal,
                    OkAction = () =>
                    {
                        Log.Info("Show monitoring point data for " + loc.Name);

                        _shell.HideMessage();
                        _shell.ActivateScreen<MonitoringPointViewModel>((x) =>
                        {
                            x.IsReadOnly = true;
                        });
                    },
                    CancelAction = () =>
                    {
                        _shell.HideMessage();
                    }
                });
            }
            else
            {
                Log.Info("Show monitoring point data for " + loc.Name);

                _shell.ActivateScreen<MonitoringPointViewModel>((x) =>
                {
                    x.IsReadOnly = true;
                });
            }
        }
    }
}
