/*
 * Sets the application-wide wait cursor and can disable one control while an operation runs.
 * Disposing the returned object restores the earlier cursor and the control's earlier enabled
 * state.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace DiverField.WpfClient
{
    /// <summary>
    ///     Shows the wait cursor (and disables the control if asked) until the returned object is disposed.
    /// </summary>
    public class WaitCursorFactory : IWaitCursorFactory
    {
        public IDisposable Create(Control control, bool disableControl)
        {
            return new WaitCursor(control, disableControl);
        }

        private sealed class WaitCursor : IDisposable
        {
            private readonly Control _control;
            private readonly bool _wasEnabled;
            private readonly Cursor _previousCursor;

            public WaitCursor(Control control, bool disableControl)
            {
                _control = control;
                _previousCursor = Mouse.OverrideCursor;
                // The previous override is saved, so nested wait cursors unwind correctly when
                // they are disposed in reverse order.
                Mouse.OverrideCursor = Cursors.Wait;

                if (_control != null)
                {
                    _wasEnabled = _control.IsEnabled;
                    // A control that was already disabled stays disabled, and with disableControl
                    // false its state is left as it was.
                    _control.IsEnabled = !disableControl && _wasEnabled;
                }
            }

            public void Dispose()
            {
                Mouse.OverrideCursor = _previousCursor;

                if (_control != null)
                {
                    _control.IsEnabled = _wasEnabled;
                }
            }
        }
    }
}
