namespace DiverOffice.BL
{
    /// <summary>
    /// One "name=value" line of a MON file section.
    /// </summary>
    public class MonFileField
    {
        /// <summary>
        /// Name of the field as the section expects it.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Name of the field as it was read from the file.
        /// </summary>
        public string NameInFile { get; set; } = string.Empty;

        public string Value { get; set; } = string.Empty;

        public string Unit { get; set; } = string.Empty;
    }
}
