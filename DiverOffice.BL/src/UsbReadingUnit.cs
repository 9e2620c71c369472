/*
 * Plain record holding a reading unit's VidPid, PartNo and Type.
 */
using System;

namespace DiverOffice.BL
{
    public class UsbReadingUnit
    {
        public string VidPid;
        public string PartNo;
        public TypeOfReadingUnit Type;
     }
}
