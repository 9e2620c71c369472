/*
 * Reads the newest data series of a location for charting, and reports whether that series already
 * has points. GetGraphByLocationId keeps only the points recorded since the first sample of the
 * last download and groups them by parameter. It thins each group with LargestTriangleThreeBuckets
 * to the configured MaxGraphDataPointCount, then copies the result into graph objects.
 * IsLastDataSeriesDownloaded applies the same newest-series rule and then counts points.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using DiverField.Core.Domain;

namespace DiverField.Core.Repositories
{
    public class DataSeriesRepository : Repository<DataSeries, int>, IDataSeriesRepository
    {
        public async Task<DataSeriesGraph> GetGraphByLocationId(int locationId, ApplicationSettings settings)
        {
            // Pressure comes from the Application row rather than from settings, and its export
            // name gets "H2O" appended, so "m" becomes "mH2O". Temperature and conductivity names
            // come from the passed settings.
            var app = await ConnectionAsync.Table<Application>().FirstAsync();
            var pressureUnit = await ConnectionAsync.GetAsync<PressureUnit>(app.PressureUnitId);
            var pressureUnitName = pressureUnit.ExportName + "H2O";
            const string columns = "data_series_id,location_id,altitude,altitude_unit,download_time,start_time," +
                                   "end_time,sample_mode,sample_rate,sample_rate_value,sample_rate_unit,fieldWorkIsDone," +
                                   "time_first_sample_last_download";

            const string dpColumns = "dp.ts_data_point_id,dp.parameter_id,dp.data_series_id,dp.parameter_value,dp.parameter_time";

            const string pColumns = "p.parameter_id,p.parameter_unit,p.parameter_type_id";
            // LIMIT 1 fetches only the highest data_series_id for the location. The filter keeps
            // it only when FieldWorkIsDone is set and false, so a done or null-flagged newest
            // series makes the method return null even if older series exist.
            var lastDataSeries = (await ConnectionAsync.QueryAsync<DataSeries>(
                    $"SELECT {columns} FROM DataSeries ds WHERE ds.location_id=? ORDER BY ds.data_series_id DESC LIMIT 1", locationId))
                .FirstOrDefault(ds => (ds.FieldWorkIsDone.HasValue && ds.FieldWorkIsDone.Equals(false)));
            if (lastDataSeries != null)
            {
                var maxPointCount = int.Parse(ConfigurationManager.AppSettings["MaxGraphDataPointCount"]);
                if (maxPointCount > 0)
                {
                    var countOfDataPoints = await ConnectionAsync.Table<DataPoint>()
                        .Where(dp => dp.DataSeriesId.Equals(lastDataSeries.Id)).CountAsync();
                }
                var timeFirstSampleLastDownload = lastDataSeries.TimeFirstSampleLastDownload;
                // The cutoff uses millisecond precision to match strftime's %f (seconds with three
                // decimals). The SQL therefore compares strings of the same fixed layout and keeps
                // only points at or after the first sample of the last download.
                var microTimeStr = timeFirstSampleLastDownload.ToString("yyyy-MM-dd HH:mm:ss.fff");
                // Ordering by parameter_time matters because the downsampling treats list order as
                // time order and keeps the first and last entries as the range ends.
                var lastDsPoints = await ConnectionAsync.QueryAsync<DataPoint>(
                    $"SELECT {dpColumns} FROM DataPoints dp " +
                    "WHERE dp.data_series_id=? AND strftime('%Y-%m-%d %H:%M:%f', parameter_time)>=? " +
                    "ORDER BY parameter_time", lastDataSeries.Id, microTimeStr);

                var lastDsParameters = await ConnectionAsync.QueryAsync<Parameter>(
                    $"SELECT {pColumns} FROM Parameters p WHERE p.data_series_id=?", lastDataSeries.Id);
                foreach (var parameter in lastDsParameters)
                {
                    // Each parameter receives only its own points, filtered from the shared list
                    // by ParameterId, and each list is thinned independently.
                    parameter.DataPoints = LargestTriangleThreeBuckets(lastDsPoints.Where(dsPoint => dsPoint.ParameterId.Equals(parameter.Id)).ToList(),
                        int.Parse(ConfigurationManager.AppSettings["MaxGraphDataPointCount"]));
                }
                lastDataSeries.Parameters = lastDsParameters;
                var startTime = lastDataSeries.StartTime;
                // The reported start is the later of the series start and the first sample of the
                // last download, matching the cutoff applied to the points.
                if (timeFirstSampleLastDownload > lastDataSeries.StartTime)
                {
                    startTime = timeFirstSampleLastDownload;
                }

                return new DataSeriesGraph
                {
                    Id = lastDataSeries.Id,
                    LocationId = lastDataSeries.LocationId,
                    Altitude = lastDataSeries.Altitude,
                    AltitudeUnit = lastDataSeries.AltitudeUnit,
                    DownloadTime = lastDataSeries.DownloadTime,
                    StartTime = startTime,
                    EndTime = lastDataSeries.EndTime,
                    SampleMode = lastDataSeries.SampleMode,
                    SampleRate = lastDataSeries.SampleRate,
                    SampleRateUnit = lastDataSeries.SampleRateUnit,
                    SampleRateValue = lastDataSeries.SampleRateValue,
                    ApplicationPressureUnit = pressureUnitName,
                    ApplicationTemperatureUnit = settings.TemperatureUnitExportName,
                    ApplicationConductivityUnit = settings.ConductivityUnitExportName,
                    Parameters = lastDsParameters.Select(p => new ParameterGraph
                    {
                        ParameterUnit = p.ParameterUnit,
                        ParameterTypeId = p.ParameterTypeId,
                        DataPoints = p.DataPoints.Select(dp => new DataPointGraph
                        {
                            Id = dp.Id,
                            ParameterId = dp.ParameterId,
                            DataSeriesId = dp.DataSeriesId,
                            ParameterValue = dp.ParameterValue,
                            ParameterTime = dp.ParameterTime
                        }).ToList()
                    }).ToList()
                };
            }
            return null;
        }

        public async Task<bool> IsLastDataSeriesDownloaded(int locationId)
        {
            // Only the highest-id series counts, and only while FieldWorkIsDone is false. A done,
            // null-flagged or absent series gives false, and otherwise the result is true only if
            // at least one data point is stored.
            var lastDataSeries = (await ConnectionAsync.QueryAsync<DataSeries>(
                    "SELECT data_series_id,fieldWorkIsDone FROM DataSeries ds WHERE ds.location_id=? ORDER BY ds.data_series_id DESC LIMIT 1", locationId))
                .FirstOrDefault(ds => (ds.FieldWorkIsDone.HasValue && ds.FieldWorkIsDone.Equals(false)));
            if (lastDataSeries == null)
                return false;
            var lastDsPointsCount = await ConnectionAsync.Table<DataPoint>()
                .Where(dp => dp.DataSeriesId.Equals(lastDataSeries.Id)).CountAsync();
            return lastDsPointsCount > 0;
        }

        /// <summary>
        /// Largest-Triangle-Three-Buckets downsampling keeps the first and last points. For each of
        /// threshold - 2 inner buckets it keeps the point forming the largest triangle with the
        /// previously kept point and the average of the next bucket. Time, as OLE Automation days,
        /// is x and the value is y.
        /// </summary>
        private List<DataPoint> LargestTriangleThreeBuckets(List<DataPoint> data, int threshold)
        {
            var dataLength = data.Count;
            // A threshold of zero, or one not below the point count, returns the input list
            // itself. With threshold 2 the divisor below is zero, the loop never runs, and only
            // the first and last points are returned.
            if (threshold >= dataLength || threshold == 0)
            {
                return data; // Nothing to do
            }
            var sampled = new List<DataPoint>();
            // Bucket size. Leave room for start and end data points
            double bucketSize = (double)(dataLength - 2) / (threshold - 2);

            var a = 0; // Initially a is the first point in the triangle
            int nextA = 0;

            sampled.Add(data[0]);

            for (var i = 0; i < threshold - 2; i++)
            {
                var avgX = 0.0;
                var avgY = 0.0;

                // Calculate point average for next bucket (containing c)
                var avgRangeStart = (int)(Math.Floor((i + 1) * bucketSize) + 1);
                var avgRangeEnd = (int)(Math.Floor((i + 2) * bucketSize) + 1);
                avgRangeEnd = avgRangeEnd < dataLength ? avgRangeEnd : dataLength;

                var avgRangeLength = avgRangeEnd - avgRangeStart;

                for (; avgRangeStart < avgRangeEnd; avgRangeStart++)
                {
                    avgX += Convert.ToDateTime(data[avgRangeStart].ParameterTime).ToOADate();
                    avgY += Convert.ToDouble(data[avgRangeStart].ParameterValue);
                }

                avgX = avgX / avgRangeLength;
                avgY = avgY / avgRangeLength;

                // Get the range for this bucket
                var rangeOffs = (int)(Math.Floor(i * bucketSize) + 1);
                var rangeTo = (int)(Math.Floor((i + 1) * bucketSize) + 1);

                // Point a
                var pointAX = Convert.ToDateTime(data[a].ParameterTime).ToOADate();
                var pointAY = Convert.ToDouble(data[a].ParameterValue);

                var maxArea = -1.0;

                for (; rangeOffs < rangeTo; rangeOffs++)
                {
                    // Calculate triangle area over three buckets
                    double area = Math.Abs((pointAX - avgX) * (Convert.ToDouble(data[rangeOffs].ParameterValue) - pointAY) -
                                   (pointAX - Convert.ToDateTime(data[rangeOffs].ParameterTime).ToOADate()) * (avgY - pointAY)) *
                                  0.5;
                    if (area > maxArea)
                    {
                        maxArea = area;
                        nextA = rangeOffs;
                    }
                }
                sampled.Add(data[nextA]);
                // The chosen point becomes a for the next bucket, so each choice depends on the
                // one before it.
                a = nextA;
            }
            // Keeping the last point gives exactly threshold points whenever 2 < threshold <
            // count.
            sampled.Add(data[dataLength-1]);
            return sampled;
        }
    }
}
