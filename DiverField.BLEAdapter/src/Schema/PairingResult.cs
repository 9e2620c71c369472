/*
 * Result of a pairing attempt, reported as status text.
 */
namespace DiverField.BLEAdapter.Schema
{
    public class PairingResult
    {
        public string Status { get; set; }
    }
}
