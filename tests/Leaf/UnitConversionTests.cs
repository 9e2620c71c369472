/*
 * Exercises the static Convert methods of each unit family, for single values and arrays, and the
 * checks of whether a unit belongs to a family.
 */
using Xunit;
using ZenraTor.Units.UnitConverter;

namespace Tests.Leaf
{
    public class UnitConversionTests
    {
        [Fact]
        public void ImportedPressureAndTemperatureSeriesAreConverted()
        {
            // Arrays are converted element by element: 2 bar gives twice the cmH2O of 1 bar.
            double[] cmH2O = Pressure.Convert(new[] { 1.0, 2.0 }, "bar", "cmH2O");
            Assert.Equal(1019.716, cmH2O[0], 3);
            Assert.Equal(2039.432, cmH2O[1], 3);
            Assert.Equal(1000.0, Pressure.Convert(1.0, "bar", "mbar"), 6);
            Assert.Equal(6.89476, Pressure.Convert(1.0, "psi", "kPa"), 5);
            Assert.Equal(212.0, Temperature.Convert(new[] { 100.0 }, "°C", "°F")[0], 6);
            // A unit the family does not know throws UnitConvertException.
            Assert.Throws<UnitConvertException>(() => Pressure.Convert(1.0, "bar", "furlong"));
        }

        [Fact]
        public void FlowmanUnitsConvertToCubicMetresPerDay()
        {
            // 1 L/s × 86400 s per day ÷ 1000 L per m³ = 86.4 m³/d.
            Assert.Equal(86.4, Flowman.Convert(1.0, "L/s", "m^3/d"), 6);
            Assert.Equal(86400.0, Flowman.Convert(1.0, "m^3/s", "m^3/d"), 6);
            Assert.Equal(2446.575546, Flowman.Convert(1.0, "ft^3/s", "m^3/d"), 6);
            Assert.Equal(0.001, Flowman.Convert(1.0, "L/day", "m^3/d"), 6);
            Assert.Equal(1.44, Flowman.Convert(1.0, "L/min", "m^3/d"), 6);
            Assert.Equal(1440.0, Flowman.Convert(1.0, "m^3/min", "m^3/d"), 6);
            Assert.Equal(40.776259, Flowman.Convert(1.0, "ft^3/min", "m^3/d"), 6);
            Assert.Equal(0.028317, Flowman.Convert(1.0, "ft^3/d", "m^3/d"), 6);
            Assert.Equal(5.450035, Flowman.Convert(1.0, "GPM", "m^3/d"), 6);
        }

        [Fact]
        public void OtherFamiliesConvertAndUnitsAreClassified()
        {
            Assert.Equal(1000.0, Conductivity.Convert(1.0, Conductivity.MScm, Conductivity.UScm), 6);
            Assert.Equal(1.609344, Length.Convert(1.0, "mi", "km"), 6);
            Assert.True(Length.IsValidUnit("ft"));
            Assert.False(Conductivity.IsValidUnit("bar"));
            // An empty unit, or units from two families, cannot be converted.
            Assert.False(Unit.IsConvertible("", "bar"));
            Assert.False(Unit.IsConvertible("bar", "°C"));
            Assert.True(Unit.IsConvertible("bar", "cmH2O"));
            Assert.Equal(10.0, Pressure.Convert(1.0, Pressure.DMH2O, Pressure.CMH2O), 6);
            // With a null source unit the values come back unchanged.
            Assert.Equal(new[] { 1.0 }, Unit.Convert(new[] { 1.0 }, null, "bar"));
        }
    }
}
