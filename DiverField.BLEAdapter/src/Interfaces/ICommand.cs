/*
 * Contract for objects that build themselves from command text.
 */
namespace DiverField.BLEAdapter.Interfaces
{
    public interface ICommand
    {
        bool Construct(string strCommandText);
    }
}
