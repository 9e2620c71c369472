/*
 * Downloads hourly air pressure and temperature for one KNMI station over a date range and stores
 * them as an external barometric series. GetAndSaveKnmiData drives the flow. GetKnmiData builds
 * the query from the station number and the dates, fetches the JSON and deserializes it. The
 * outcome is then classified by HTTP status and content. SaveJsonData converts each usable point
 * to project time, centimetres of water and degrees Celsius, and hands the resulting DataTable to
 * ImportingController. The Station enum value is used both as the station number in the query and,
 * through its display-name attribute, as part of the stored location name.
 */
using DiverOffice.DB;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace DiverOffice.BL
{
    public class KNMI
    {
        /// <summary>
        /// Class-level logger; only the download's exception path writes to it.
        /// </summary>
        private static readonly NLog.Logger nLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Outcome reported by GetAndSaveKnmiData; the imported count returned beside it is -1 for
        /// every value other than OK.
        /// </summary>
        public enum KnmiDownloadResult
        {
            OK,
            NoData,
            NoConnection
        }

        //    1	           210    VALKENBURG
        //    2	           225    IJmuiden
        //    3	           235    DE KOOY
        //    4          	240    SCHIPHOL
        //    5	           242    VLIELAND
        //    6	           249    BERKHOUT
        //    7	           251    HOORN TERHOLE
        //    8	           257    WIJK AAN ZEE
        //    9          	260    DE BILT
        //    10	           265    SOESTERBERG
        //    11	           267    STAVOREN
        //    12	           269    LELYSTAD
        //    13	           270    LEEUWARDEN
        //    14	           273    MARKNESSE
        //    15	           275    DEELEN
        //    16	           277    LAUWERSOOG
        //    17	           278    HEINO
        //    18	           279    HOOGEVEEN
        //    19	           280    EELDE
        //    20	           283    HUPSEL
        //    21	           286    NIEUW BEERTA
        //    22	           290    TWENTHE
        //    23	           310    VLISSINGEN
        //    24	           319    WESTDORPE
        //    25	           323    WILHELMINADORP
        //    26	           330    HOEK VAN HOLLAND
        //    27	           340    WOENSDRECHT
        //    28	           344    ROTTERDAM
        //    29	           348    CABAUW
        //    30	           350    GILZE-RIJEN
        //    31	           356    HERWIJNEN
        //    32	           370    EINDHOVEN
        //    33	           375    VOLKEL
        //    34	           377    ELL
        //    35	           380    MAASTRICHT
        //    36	           391    ARCEN
        public enum Station
        {
            /// <summary>
            /// Each numeric value is the station number sent in the stns query parameter and
            /// embedded in the saved location name, so changing a value changes both the request
            /// and the stored name.
            /// </summary>
            [EnumDisplayName("Valkenburg")]
            Valkenburg = 210,
            [EnumDisplayName("Voorschoten")]
            Voorschoten = 215,
            [EnumDisplayName("IJmuiden")]
            IJmuiden = 225,
            [EnumDisplayName("De Kooy")]
            DeKooy = 235,
            [EnumDisplayName("Schiphol")]
            Schiphol = 240,
            [EnumDisplayName("Vlieland")]
            Vlieland = 242,
            [EnumDisplayName("Berkhout")]
            Berkhout = 249,
            [EnumDisplayName("Hoorn")]
            Hoorn = 251,
            [EnumDisplayName("Wijk Aan Zee")]
            WijkAanZee = 257,
            [EnumDisplayName("De Bilt")]
            DeBilt = 260,
            [EnumDisplayName("Soesterberg")]
            Soesterberg = 265,
            [EnumDisplayName("Stavoren")]
            Stavoren = 267,
            [EnumDisplayName("Lelystad")]
            Lelystad = 269,
            [EnumDisplayName("Leeuwarden")]
            Leeuwarden = 270,
            [EnumDisplayName("Marknesse")]
            Marknesse = 273,
            [EnumDisplayName("Deelen")]
            Deelen = 275,
            [EnumDisplayName("Lauwersoog")]
            Lauwersoog = 277,
            [EnumDisplayName("Heino")]
            Heino = 278,
            [EnumDisplayName("Hoogeveen")]
            Hoogeveen = 279,
            [EnumDisplayName("Eelde")]
            Eelde = 280,
            [EnumDisplayName("Hupsel")]
            Hupsel = 283,
            [EnumDisplayName("Nieuw Beerta")]
            NieuwBeerta = 286,
            [EnumDisplayName("Twenthe")]
            Twenthe = 290,
            [EnumDisplayName("Vlissingen")]
            Vlissingen = 310,
            [EnumDisplayName("Westdorp")]
            Westdorp = 319,
            [EnumDisplayName("Wilhelminadorp")]
            Wilhelminadorp = 323,
            [EnumDisplayName("Hoek van Holland")]
            HoekVanHolland = 330,
            [EnumDisplayName("Woensdrecht")]
            Woensdrecht = 340,
            [EnumDisplayName("Rotterdam")]
            Rotterdam = 344,
            [EnumDisplayName("Cabauw")]
            Cabauw = 348,
            [EnumDisplayName("Gilze-Rijen")]
            GilzeRijen = 350,
            [EnumDisplayName("Herwijnen")]
            Herwijnen = 356,
            [EnumDisplayName("Eindhoven")]
            Eindhoven = 370,
            [EnumDisplayName("Volkel")]
            Volkel = 375,
            [EnumDisplayName("Ell")]
            Ell = 377,
            [EnumDisplayName("Maastricht")]
            Maastricht = 380,
            [EnumDisplayName("Arcen")]
            Arcen = 391
        }

        /// <summary>
        /// Shape of one element of the downloaded JSON array; field names must match the JSON keys
        /// for Json.NET to fill them. P and T are nullable, so absent or null readings deserialize
        /// as null instead of failing, and such points are skipped on save.
        /// </summary>
        class KnmiAwsDataPoint
        {
            /// <summary>
            /// Day of the reading as text; SaveJsonData parses it with DateTime.Parse and then adds
            /// hour to it.
            /// </summary>
            public string date;
            public int hour;
            /// <summary>
            /// Pressure in tenths of hPa, as scaled by SaveJsonData.
            /// </summary>
            public int? P;
            public int station_code;
            /// <summary>
            /// Temperature in tenths of a degree; multiplied by 0.1 on save.
            /// </summary>
            public int? T;
        }

        /// <summary>
        /// Marker read by GetDisplayName through reflection; being private, only enums inside this
        /// class can carry it.
        /// </summary>
        private class EnumDisplayNameAttribute : Attribute
        {
            public EnumDisplayNameAttribute(string name)
            {
                DisplayName = name;
            }

            public string DisplayName { get; private set; }
        }

        /// <summary>
        /// Returns the outcome, the number of rows written (or -1), and the raw HTTP response so
        /// the caller can inspect its status. Status 204 maps to NoData, and any other status
        /// except 200 maps to NoConnection; both checks run before the data is looked at.
        /// </summary>
        public static async Task<(KnmiDownloadResult, int importedDataPoints, HttpResponseMessage httpResponseMessage)> GetAndSaveKnmiData(Station station, DateTime startDate, DateTime endDate, decimal elevation)
        {
            var (knmiData, payload) = await GetKnmiData(station, startDate, endDate);
            if (payload.StatusCode != HttpStatusCode.OK && payload.StatusCode != HttpStatusCode.NoContent)
            {
                return ((KnmiDownloadResult.NoConnection, -1, payload));
            }

            if (payload.StatusCode == HttpStatusCode.NoContent)
            {
                return ((KnmiDownloadResult.NoData, -1, payload));
            }

            // A null list means GetKnmiData caught an exception. Its placeholder response keeps
            // the default status 200, so only this check turns that failure into NoConnection.
            if (knmiData == null) return ((KnmiDownloadResult.NoConnection, -1, payload));
            // An empty list, or one where no point has a pressure value, is reported as NoData
            // instead of saving an empty series.
            if (knmiData.Count == 0 || knmiData.Count(x => x.P.HasValue) == 0) return ((KnmiDownloadResult.NoData, -1, payload));

            var importedDataPoints = SaveJsonData(knmiData, station, startDate, endDate, elevation);
            return (KnmiDownloadResult.OK, importedDataPoints, payload);
        }

        /// <summary>
        /// Returns the parsed list together with the response. On a non-success status the list is
        /// empty rather than null. On an exception the list is null and the response is the unsent
        /// placeholder created at the start.
        /// </summary>
        private static async Task<(List<KnmiAwsDataPoint> knmiMeteoStationData, HttpResponseMessage response)> GetKnmiData(Station station, DateTime startDate, DateTime endDate)
        {
            var response = new HttpResponseMessage();
            var knmiMeteoStationData = new List<KnmiAwsDataPoint>();

            // Local or unspecified dates are converted to UTC before being formatted into the
            // query; ToUniversalTime treats an unspecified kind as local.
            if (startDate.Kind != DateTimeKind.Utc)
            {
                startDate = startDate.ToUniversalTime();
            }
            if (endDate.Kind != DateTimeKind.Utc)
            {
                endDate = endDate.ToUniversalTime();
            }

            // The request runs one day past the end date, so readings whose UTC day differs from
            // their project-time day are still fetched. SaveJsonData then trims anything beyond
            // the end date's last second in project time.
            endDate = endDate.AddDays(1);

            // The KnmiHourlyDataUrl app setting overrides the built-in endpoint. The query asks
            // for variables P and T for one station, with dates formatted as yyyyMMdd, in JSON
            // format.
            var url = $"{System.Configuration.ConfigurationManager.AppSettings["KnmiHourlyDataUrl"] ?? "https://www.daggegevens.knmi.nl/klimatologie/uurgegevens"}?stns={(int)station}&vars=P:T&start={startDate:yyyyMMdd}&end={endDate:yyyyMMdd}&fmt=json";
            // A new HttpClient is created and disposed for each call.
            using (var httpClient = new HttpClient())
            {
                try
                {
                    var errors = new List<string>();
                    response = await httpClient.GetAsync(url);

                    if (response.IsSuccessStatusCode)
                    {
                        var stringContent = await response.Content.ReadAsStringAsync();
                        // Deserialization errors are marked handled, so one bad value does not
                        // abort parsing of the whole array.
                        knmiMeteoStationData = JsonConvert.DeserializeObject<List<KnmiAwsDataPoint>>(stringContent,
                            new JsonSerializerSettings
                            {
                                Error = (sender2, args) =>
                                {
                                    errors.Add(args.ErrorContext.Error.Message);
                                    args.ErrorContext.Handled = true;
                                }
                            });
                    }

                    return (knmiMeteoStationData, response);
                }
                catch (Exception ex)
                {
                    // Network and parsing failures are logged as warnings and not rethrown; the
                    // caller sees them only as a null list.
                    nLogger.Warn(ex, "Exception while getting KNMI data");
                    knmiMeteoStationData = null;
                    return (knmiMeteoStationData, response);
                }
            }
        }


        /// <summary>
        /// Looks up the enum member by its name and returns the text of its EnumDisplayName
        /// attribute; for example, DeBilt gives "De Bilt". Returns the literal "UNKOWN" when no
        /// member or no attribute is found.
        /// </summary>
        public static string GetDisplayName(Station station)
        {
            Type type = station.GetType();
            MemberInfo[] memInfo = type.GetMember(Enum.GetName(type, station));
            if (memInfo.Length == 0)
            {
                return "UNKOWN";
            }

            object[] customAttributes = memInfo[0].GetCustomAttributes(typeof(EnumDisplayNameAttribute), false);
            if (customAttributes.Length == 0)
            {
                return "UNKOWN";
            }

            return ((EnumDisplayNameAttribute) customAttributes[0]).DisplayName;
        }

        /// <summary>
        /// Builds the location name under which the series is saved; for example, Station.DeBilt
        /// becomes "KNMI 260 De Bilt".
        /// </summary>
        private static string GetLocationNameForStation(Station station)
        {
            return $"KNMI {(int)station} {GetDisplayName(station)}";
        }

        /// <summary>
        /// Converts the downloaded points into a timestamp/pressure/temperature table and saves it
        /// through ImportingController. Returns the number of rows saved, or -1 when the save does
        /// not yield a positive series id.
        /// </summary>
        private static int SaveJsonData(List<KnmiAwsDataPoint> knmiData, Station? selectedStation,
            DateTime startTime, DateTime endTime, decimal elevation)
        {
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("timestamp", typeof(DateTime));
            dataTable.Columns.Add("pressure", typeof(float));
            dataTable.Columns.Add("temperature", typeof(float));

            foreach (var dataPoint in knmiData)
            {
                // A point missing either pressure or temperature is dropped entirely, so every row
                // carries both values.
                if (!dataPoint.P.HasValue || !dataPoint.T.HasValue)
                {
                    continue;
                }

                // The parsed date is converted to UTC first and the hour is added afterwards; for
                // hour 5 the timestamp lands five hours after the UTC form of the parsed day. It
                // is then shifted into project time for filtering and storage.
                DateTime ts = DateTime.Parse(dataPoint.date);
                ts = ts.ToUniversalTime();
                ts = ts.AddHours(dataPoint.hour);
                var projectTime = Utility.ConvertUtcToProjectTime(ts);

                // Keeps readings from startTime up to one second before the day after endTime, so
                // the whole end day is included. For example, with endTime at midnight, 23:00 that
                // day is kept and midnight of the next day is not.
                if (projectTime < startTime || projectTime > endTime.AddDays(1).AddSeconds(-1))
                {
                    // filtering out extra outside our download range
                    continue;
                }

                // Pressure [0.1 hPa] * 0.1 = [hPa]; correct for elevation [m] * 125/1000 [hPa]; / 0.980665 = [cm water]

                decimal pressure = ((((decimal)dataPoint.P.Value) * 0.1m) - (elevation * 125/1000)) / 0.980665m;
                // For example, the pressure line above turns P 10132 at an elevation of 10 m into
                // (1013.2 - 1.25) / 0.980665, about 1031.9. Here T 153 becomes 15.3.
                decimal temperature = ((decimal)dataPoint.T.Value) * 0.1m;
                dataTable.Rows.Add(projectTime, pressure, temperature);
            }

            // The units declared here must match the conversions above: pressure in centimetres of
            // water and temperature in Celsius.
            var settings = new BaroImportSetting
            {
                PressureType = "cmH2O",
                TemperatureType = "C"
            };

            var importController = ImportingController.Instance;
            // The cast requires selectedStation to be non-null; GetAndSaveKnmiData always passes a
            // station.
            int dataSeriesId = importController.SaveExternalBaroData(
                dataTable, 
                2, 
                GetLocationNameForStation((Station)selectedStation),                 
                settings);
            // Rows.Count counts only the points that passed both filters, not the downloaded
            // total.
            return dataSeriesId > 0 ? dataTable.Rows.Count : -1;
        }
    }
}
