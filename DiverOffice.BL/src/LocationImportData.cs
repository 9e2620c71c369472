/*
 * Holds a location name with its cable length and top of casing.
 */
namespace DiverOffice.BL
{
    public class LocationImportData
    {
        public ValueUnit CableLength { get; set; }
        public string LocationName { get; set; }
        public ValueUnit TopOfCasing { get; set; }
    }
}
