/*
 * Contract for the main shell: it activates screens (optionally configuring one first), shows and
 * hides messages, shows help, and returns a disposable wait state over a control.
 */
using System;
using System.Windows.Controls;

using Caliburn.Micro;

using DiverField.WpfClient.ViewModels;
using Message = DiverField.WpfClient.ViewModels.Message;

namespace DiverField.WpfClient
{


	public interface IShell
	{
		void ActivateScreen<T>() where T : IScreen;
		void ActivateScreen<T>(System.Action<T> configure) where T : IScreen;
		void ShowMessage(Message message);
		IDisposable Wait(Control control, bool disableControl = true);
		void HideMessage();
		void ShowHelp();
	}
}
