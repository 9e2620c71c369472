// Caliburn.Micro 2.0.2 (the version served) has no Screen.Set(ref field, value), which the screens call
// (it came with Caliburn.Micro 3). This base adds it; screens under DiverField.WpfClient get it before Caliburn's Screen.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace DiverField.WpfClient
{
    public class Screen : Caliburn.Micro.Screen
    {
        public virtual bool Set<T>(ref T oldValue, T newValue, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(oldValue, newValue))
            {
                return false;
            }

            oldValue = newValue;
            NotifyOfPropertyChange(propertyName ?? string.Empty);
            return true;
        }
    }
}
