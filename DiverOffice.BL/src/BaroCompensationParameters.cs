/*
 * Holds the barometric compensation settings for one location within one project: gravity, water
 * density, latitude and altitude values with their units, and a baro location ID. The constructor
 * stores the two IDs and then calls Init. Init takes all four units from the current application
 * unit set and fills gravity, density and latitude from the public default constants, so a new
 * instance can be used without further setup. Static read-only properties expose the allowed
 * ranges for altitude, latitude and TDS for callers to validate against.
 */
namespace DiverOffice.BL
{
    public class BaroCompensationParameters
    {
        #region Constructors

        public BaroCompensationParameters(int locationId, int projectId)
        {
            LocationID = locationId;
            ProjectID = projectId;

            // Init sets neither LocationID nor ProjectID, so the IDs assigned above survive
            // initialisation.
            Init();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Default water density, copied into DensityValue by Init.
        /// </summary>
        public const double DENSITY = 1000.0;

        /// <summary>
        /// Default gravity, copied into GravityValue by Init.
        /// </summary>
        public const double GRAVITY = 9.80665;

        /// <summary>
        /// Default latitude, copied into LatitudeValue by Init.
        /// </summary>
        public const double LATITUDE = 45.5069;

        /// <summary>
        /// The altitude, latitude and TDS bounds are private and can be read only through the
        /// static Minimum and Maximum properties below.
        /// </summary>
        private const double MAXALTITUDE_METER = 5000.0;

        private const double MAXLATITUDE = 90.0;

        private const double MAXTDS = 10000000.0;

        private const double MINALTITUDE_METER = 0.0;

        private const double MINLATITUDE = -90.0;

        private const double MINTDS = -10000000.0;

        public static double MaximumAltitudeInMeter
        {
            get
            {
                return BaroCompensationParameters.MAXALTITUDE_METER;
            }
        }

        public static double MaximumLatitude
        {
            get
            {
                return BaroCompensationParameters.MAXLATITUDE;
            }
        }

        public static double MaximumTDS
        {
            get
            {
                return BaroCompensationParameters.MAXTDS;
            }
        }

        public static double MinimumAltitudeInMeter
        {
            get
            {
                return BaroCompensationParameters.MINALTITUDE_METER;
            }
        }

        public static double MinimumLatitude
        {
            get
            {
                return BaroCompensationParameters.MINLATITUDE;
            }
        }

        public static double MinimumTDS
        {
            get
            {
                return BaroCompensationParameters.MINTDS;
            }
        }

        public ApplicationUnit AltitudeUnit { get; set; }

        public double AltitudeValue { get; set; }

        public bool AltitudeUseToc { get; set; }

        /// <summary>
        /// Init sets this to -1 rather than leaving the int default of 0.
        /// </summary>
        public int BaroLocationID { get; set; }

        public DensityType DensityType { get; set; }

        public ApplicationUnit DensityUnit { get; set; }

        public double DensityValue { get; set; }

        public GravityType GravityType { get; set; }

        public ApplicationUnit GravityUnit { get; set; }

        public double GravityValue { get; set; }

        public ApplicationUnit LatitudeUnit { get; set; }

        public double LatitudeValue { get; set; }

        public int LocationID { get; set; }

        public int ProjectID { get; set; }

        public bool UseDiverHubBaroComp { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// The units are read from CurrentApplicationUnits once, at construction time.
        /// AltitudeValue, AltitudeUseToc and UseDiverHubBaroComp are not set here and keep their
        /// type defaults of 0 and false.
        /// </summary>
        private void Init()
        {
            GravityType = GravityType.DEFAULT;
            GravityUnit = ApplicationUnitController.GetInstance().CurrentApplicationUnits.GravityUnit;
            AltitudeUnit = ApplicationUnitController.GetInstance().CurrentApplicationUnits.LengthUnit;
            DensityType = DensityType.STANDARD;
            DensityUnit = ApplicationUnitController.GetInstance().CurrentApplicationUnits.DensityUnit;
            LatitudeUnit = ApplicationUnitController.GetInstance().CurrentApplicationUnits.LatitudeUnit;

            GravityValue = BaroCompensationParameters.GRAVITY;
            DensityValue = BaroCompensationParameters.DENSITY;
            LatitudeValue = BaroCompensationParameters.LATITUDE;
            BaroLocationID = -1;
        }

        #endregion
    }
}
