/*
 * Household block for one data logger, identified by DxtNumber and IsBaro. Its Process override
 * folds the diver and baro variants of two keys into the names the base class knows.
 */
using System;

namespace ALTALIX.Diver.DataFormats.Household
{
    public class DataLoggerBlock : HouseholdBlockBase
    {
        public DataLoggerBlock(int dxtNumber, bool isBaro)
        {
            this.DxtNumber = dxtNumber;
            this.IsBaro = isBaro;
        }

        public int DxtNumber { get; protected set; }

        public bool IsBaro { get; protected set; }

        public float? BatteryVoltageDxtInV { get; protected set; }

        public int? SignalStrengthInDbm { get; protected set; }

        public int? Cor { get; protected set; }

        public int? BlocksRead { get; protected set; }

        public int? MissingBlocks { get; protected set; }

        /// <summary>
        /// Through the base mapping, "Battery voltage Baro [V]" becomes "BatteryvoltageInV" and
        /// sets BatteryVoltageInV, because the property lookup ignores case. Keys that match
        /// neither pair go to the base class unchanged.
        /// </summary>
        public override bool Process(string key, string value)
        {
            if ( key.Equals( "Sn Diver", StringComparison.InvariantCultureIgnoreCase ) || key.Equals( "Sn Baro", StringComparison.InvariantCultureIgnoreCase ) )
            {
                return base.Process( "SerialNumber", value );
            }
            else if ( key.Equals( "Battery voltage Diver [V]", StringComparison.InvariantCultureIgnoreCase ) || key.Equals( "Battery voltage Baro [V]", StringComparison.InvariantCultureIgnoreCase ) )
            {
                return base.Process( "Battery voltage [V]", value );
            }

            return base.Process( key, value );
        }
    }
}
