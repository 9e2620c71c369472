namespace ALTALIX.Diver.DataFormats
{
    /// <summary>
    /// Represents the sample type.
    /// </summary>
    public enum SampleType
    {
        FixedTime = 'T',
        NormalSampling = FixedTime,
        EventBased = 'L'
    }
}
