/*
 * Abstract base that leaves turning command text into a command to subclasses.
 */
using DiverField.BLEAdapter.Interfaces;
using DiverField.BLEAdapter.Schema;

namespace DiverField.BLEAdapter
{
    public abstract class CommandAdapter : ICommand
    {
        public abstract bool Construct(string strCommandText);
    }
}
