/*
 * NoSamples and AllSamples are aliases of NoData (0) and AllData (2); LastData is 1.
 */
namespace ALTALIX.Diver.Communication.GateSMessages
{
    public enum DataCollectionMode : byte
    {
        NoData = 0,
        LastData,
        AllData,
        NoSamples = NoData,
        AllSamples = AllData
    }

}
