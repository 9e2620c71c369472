namespace ALTALIX.Diver.DataFormats
{
    /// <summary>
    /// Represents the sample type.
    /// </summary>
    public enum SampleType
    {
        FixedTime = 'T',
        EventBased = 'L'
    }
}
