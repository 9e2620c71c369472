// Caliburn.Micro 2.0.2 (the version served) has no PropertyChangedBase.Set(ref field, value), which the view models
// call (it came with Caliburn.Micro 3). This base adds it; classes under DiverField.WpfClient that derive from
// PropertyChangedBase get this one before Caliburn's.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace DiverField.WpfClient
{
    public class PropertyChangedBase : Caliburn.Micro.PropertyChangedBase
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
