/*
 * Extension methods on Logger that turn its SampleRate text into usable forms. Each one seeds a
 * unit and a value, passes them by ref to SamplingMethod.GetUnitAndValueFromSampleRate, and
 * reshapes what comes back. The reshaped forms are a string/double pair, an enum/nullable int
 * pair, a TimeSpan, or a yes/no answer on whether a smart future start applies. ClockUpdater uses
 * the TimeSpan form to step a future start time forward.
 */
using DiverOffice.BL;
using System;

namespace DiverField.WpfClient.Extensions
{
    public static class LoggerSettingsParserWrapperExtensions
    {
        /// <summary>
        /// Uses the parser overload that takes a string unit and a double value, and copies both
        /// into a SampeRateAndUnitResult.
        /// </summary>
        public static SampeRateAndUnitResult GetSampleRateAndUnit(this Logger logger)
        {
            var unit = "";
            var value = 0.0;
            SamplingMethod.GetUnitAndValueFromSampleRate(logger.SampleRate, ref unit, ref value);
            var result = new SampeRateAndUnitResult
            {
                Rate = unit,
                Value = value,
            };
            return result;
        }

        /// <summary>
        /// Uses the enum-unit overload, where the value comes back as text. Value is null when that
        /// text is not an integer, so callers must handle a missing number.
        /// </summary>
        public static SampleRateAndUnitEnumResult GetSampleRateAndUnitEnum(this Logger logger)
        {
            var unit = LoggerSampleRateUnit.Seconds;
            var value = "";

            SamplingMethod.GetUnitAndValueFromSampleRate(logger.SampleRate, ref unit, ref value);

            var result = new SampleRateAndUnitEnumResult
            {
                Unit = unit,
                Value = (int.TryParse(value, out var intResult)) ? intResult : (int?)null,
            };
            return result;
        }

        /// <summary>
        /// The Hours, Minutes and Seconds cases call int.Parse, which throws if the value text is
        /// not an integer. A unit outside the listed cases yields a zero-length TimeSpan. For
        /// example, Minutes with "15" gives a 15-minute span.
        /// </summary>
        public static TimeSpan GetSampleRateTimespan(this Logger logger)
        {
            TimeSpan sampleRateTimespan;
            LoggerSampleRateUnit unit = LoggerSampleRateUnit.Seconds;
            string value = "";

            SamplingMethod.GetUnitAndValueFromSampleRate(logger.SampleRate, ref unit, ref value);

            switch (unit)
            {
                case LoggerSampleRateUnit.Hours:
                    sampleRateTimespan = new TimeSpan(0, int.Parse(value), 0, 0);
                    break;
                case LoggerSampleRateUnit.Minutes:
                    sampleRateTimespan = new TimeSpan(0, 0, int.Parse(value), 0);
                    break;
                case LoggerSampleRateUnit.Seconds:
                    sampleRateTimespan = new TimeSpan(0, 0, 0, int.Parse(value));
                    break;
                case LoggerSampleRateUnit.Milliseconds:
                    sampleRateTimespan = new TimeSpan(0, 0, 0, 0, 500);
                    break;
                default:
                    sampleRateTimespan = new TimeSpan();
                    break;
            }
            return sampleRateTimespan;
        }

        /// <summary>
        /// Event-based and pumping-test methods return false before the rate is parsed. Otherwise
        /// the result is false for milliseconds, for seconds and for fewer than 15 minutes. For
        /// example, 10 minutes gives false, while 15 minutes or any hour rate gives true.
        /// </summary>
        public static bool HasSmartFutureStart(this Logger logger)
        {
            if (SamplingMethodCollection.IsEventBase(logger.SampleMethod) || SamplingMethodCollection.IsPumpingTest(logger.SampleMethod))
            {
                return false;
            }

            var unit = LoggerSampleRateUnit.Hours;
            var value = String.Empty;
            
            SamplingMethod.GetUnitAndValueFromSampleRate(logger.SampleRate, ref unit, ref value);

            if(unit == LoggerSampleRateUnit.Milliseconds)
            {
                return false;
            }
            if (unit == LoggerSampleRateUnit.Seconds)
            {
                return false;
            }
            // The minute count is only converted when the unit is Minutes. Convert.ToInt32 with
            // base 10 throws on text that is not a number.
            if ((unit == LoggerSampleRateUnit.Minutes) && ((Convert.ToInt32(value, 10)) < 15))
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Result of GetSampleRateAndUnitEnum. Value is null when the parsed value was not an integer.
    /// </summary>
    public class SampleRateAndUnitEnumResult
    {
        public LoggerSampleRateUnit Unit { get; set; }
        public int? Value { get; set; }
    }

    /// <summary>
    /// Result of GetSampleRateAndUnit: the unit text goes in Rate and the number goes in Value.
    /// </summary>
    public class SampeRateAndUnitResult
    {
        public string Rate { get; set; }
        public double Value { get; set; }
    }
}
