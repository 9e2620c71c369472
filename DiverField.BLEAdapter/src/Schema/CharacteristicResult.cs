/*
 * Result of a characteristic operation: a success flag and a message.
 */
namespace DiverField.BLEAdapter.Schema
{
    public class CharacteristicResult
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }
}
