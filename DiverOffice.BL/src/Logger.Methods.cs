/*
 * Decides from a logger type ID whether the averaging sample method is offered: true only for M15,
 * M16, M17, M21 and M24.
 */
using Draretor.DiverOffice.License;

namespace DiverOffice.BL
{
    public partial class Logger
    {
        private static bool DoesDiverSupportAveragingSampleMethodInternal(int nTypeID)
        {
            return (nTypeID == (int)LoggerType.M15 || nTypeID == (int)LoggerType.M16 || nTypeID == (int)LoggerType.M17 || nTypeID == (int)LoggerType.M21 ||
                    nTypeID == (int)LoggerType.M24);
        }
    }
}
