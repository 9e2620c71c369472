using Xunit;
using ZenraTor.Units.UnitConverter;

namespace Tests.Leaf
{
    public class UnitConversionTests
    {
        [Fact]
        public void ImportedPressureAndTemperatureSeriesAreConverted()
        {
            double[] cmH2O = Pressure.Convert(new[] { 1.0, 2.0 }, "bar", "cmH2O");
            Assert.Equal(1019.716, cmH2O[0], 3);
            Assert.Equal(2039.432, cmH2O[1], 3);
            Assert.Equal(1000.0, Pressure.Convert(1.0, "bar", "mbar"), 6);
            Assert.Equal(6.89476, Pressure.Convert(1.0, "psi", "kPa"), 5);
            Assert.Equal(212.0, Temperature.Convert(new[] { 100.0 }, "°C", "°F")[0], 6);
            Assert.Throws<UnitConvertException>(() => Pressure.Convert(1.0, "bar", "furlong"));
        }

        [Theory]
        [InlineData("L/s", 86.4)]
        [InlineData("m^3/s", 86400.0)]
        [InlineData("ft^3/s", 2446.575546)]
        [InlineData("L/day", 0.001)]
        [InlineData("L/min", 1.44)]
        [InlineData("m^3/min", 1440.0)]
        [InlineData("ft^3/min", 40.776259)]
        [InlineData("ft^3/d", 0.028316847)]
        [InlineData("GPM", 5.450035)]
        public void FlowmanUnitsConvertToCubicMetresPerDay(string unit, double m3PerDay)
        {
            Assert.Equal(m3PerDay, Flowman.Convert(1.0, unit, "m^3/d"), 5);
        }

        [Fact]
        public void OtherFamiliesConvertAndUnitsAreClassified()
        {
            Assert.Equal(1000.0, Conductivity.Convert(1.0, Conductivity.MScm, Conductivity.UScm), 6);
            Assert.Equal(1.609344, Length.Convert(1.0, "mi", "km"), 6);
            Assert.True(Length.IsValidUnit("ft"));
            Assert.False(Conductivity.IsValidUnit("bar"));
            Assert.False(Unit.IsConvertible("", "bar"));
            Assert.Equal(new[] { 1.0 }, Unit.Convert(new[] { 1.0 }, null, "bar"));
        }
    }
}
