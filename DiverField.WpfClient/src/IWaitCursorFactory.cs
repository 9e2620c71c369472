/*
 * Creates a disposable wait state for a control, optionally disabling the control.
 */
using System;
using System.Windows.Controls;

namespace DiverField.WpfClient
{
	public interface IWaitCursorFactory
	{
		IDisposable Create(Control control, bool disableControl);
	}
}
