// Caliburn.Micro 2.0.2 (the version served) has no Set(ref field, value) on Conductor<T>.Collection.OneActive, which
// ShellViewModel calls (it came with Caliburn.Micro 3). This adds it under the same name, found before Caliburn's.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace DiverField.WpfClient
{
    public static class Conductor<T> where T : class
    {
        public static class Collection
        {
            public class OneActive : Caliburn.Micro.Conductor<T>.Collection.OneActive
            {
                public virtual bool Set<TValue>(ref TValue oldValue, TValue newValue, [CallerMemberName] string propertyName = null)
                {
                    if (EqualityComparer<TValue>.Default.Equals(oldValue, newValue))
                    {
                        return false;
                    }

                    oldValue = newValue;
                    NotifyOfPropertyChange(propertyName ?? string.Empty);
                    return true;
                }
            }
        }
    }
}
