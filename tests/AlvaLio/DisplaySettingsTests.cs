/*
 * Unit tests that check display-setting classes through their public members only. They cover
 * resolution-interval stepping and its clamping at the top, the unit-dependent text of axis and
 * cursor labels, parsing of a time description, XML round trips of sweep and explorer settings
 * (also with an element cut out), inserting extra resolution steps, and grouping analyzer
 * parameters by unit. Each test builds its own objects, and one test sets the current culture to
 * invariant so that its expected decimal points are dots.
 */
using System.Collections.Generic;
using System.Globalization;
using AlvaLio.Common;
using GalteLio.Parameter;
using AlvaLio.SweepsDisplay;
using AlvaLio.WpfHelper.ChartCustomization;
using Xunit;

namespace Tests
{
    public class DisplaySettingsTests
    {
        [Fact]
        public void VoltageIntervalStepsWithinItsBounds()
        {
            // Starting at 1000 µV, one Increment is expected to give 2000 shown in mV, and two
            // Decrement calls from there are expected to land on ±500 µV.
            var interval = new VoltageResolutionInterval(1000);
            interval.Increment();
            Assert.Equal(2000, interval.ActualValueInMicroVolt);
            Assert.Equal("mV", interval.ActualUnit);

            interval.Decrement();
            interval.Decrement();
            Assert.Equal("±500 µV", interval.ActualDescription);

            // At 5000000 µV, Increment leaves the value unchanged and HasSuccessor is false, so
            // this is expected to be the top step.
            var top = new VoltageResolutionInterval(5000000);
            top.Increment();
            Assert.Equal(5000000, top.ActualValueInMicroVolt);
            Assert.False(top.HasSuccessor);

            // A value that is not a step, 123, is expected to come out as 100.
            Assert.Equal(100, new VoltageResolutionInterval(123).ActualValueInMicroVolt);
        }

        [Fact]
        public void VoltageLabelsFollowTheIntervalUnit()
        {
            // The formatter follows the interval it was given: at 2000 µV, 2500 prints as 2.5.
            // Once the interval is set to 100 µV, the cursor label for the same value prints as
            // 2500.
            var interval = new AlvaLio.VoltageResolutionInterval(2000);
            var formatter = new VoltageAxisLabelFormatter(interval);

            Assert.Equal("2.5", formatter.FormatLabel(2500.0));

            interval.ActualValueInMicroVolt = 100;
            Assert.Equal("2500", formatter.FormatCursorLabel(2500.0));
        }

        [Fact]
        public void TimeIntervalDescriptionParsesUnits()
        {
            var interval = new SmallTimeResolutionInterval();

            // A description written with a comma decimal, 0,1 s, is expected to read back as 100
            // ms, and setting 7 ms is expected to leave it at 100 ms.
            interval.ActualDescription = "0,1 s";
            Assert.Equal("100 ms", interval.ActualDescription);

            interval.ActualDescription = "7 ms";
            Assert.Equal("100 ms", interval.ActualDescription);
        }

        [Fact]
        public void SettingsRoundTripThroughXml()
        {
            var settings = new SweepsDisplaySettings { OverlayNumber = 4 };
            // The zoom intervals are used right after SetDefaultValuesIfNull, so the test depends
            // on that call filling them.
            settings.SetDefaultValuesIfNull();
            settings.ZoomVoltageResolutionInterval.ActualValueInMicroVolt = 20000;
            settings.ZoomTimeResolutionInterval.ActualDescription = "200 ms";

            Assert.True(SweepsDisplaySettings.FromXmlString(settings.GetXmlString(), out var read).IsOK());
            Assert.Equal(4, read.OverlayNumber);
            Assert.Equal(20000, read.ZoomVoltageResolutionInterval.ActualValueInMicroVolt);
            Assert.Equal("200 ms", read.ZoomTimeResolutionInterval.ActualDescription);

            // The regex cuts the OverlayNumber element out of the XML, and reading must still
            // succeed and give 1.
            string withoutOverlay = System.Text.RegularExpressions.Regex.Replace(settings.GetXmlString(), "<OverlayNumber>.*</OverlayNumber>", "");
            Assert.True(SweepsDisplaySettings.FromXmlString(withoutOverlay, out var old).IsOK());
            Assert.Equal(1, old.OverlayNumber);
        }

        [Fact]
        public void LoadedSettingsKeepTheirPartsAndOlderOnesStillLoad()
        {
            // An interval set before SetDefaultValuesIfNull must still be the same instance
            // afterwards.
            var sorter = new AlvaLio.SpikeSorterDisplay.SpikeSorterDisplaySettings { TimeRangeInterval = new AlvaLio.SpikeSorterDisplay.TimeRangeInterval() };
            var saved = sorter.TimeRangeInterval;
            sorter.SetDefaultValuesIfNull();
            Assert.Same(saved, sorter.TimeRangeInterval);

            // (?s) lets .* span lines, so the whole nested average-settings element is removed,
            // and reading must still succeed with that property non-null.
            string older = System.Text.RegularExpressions.Regex.Replace(new ExplorerPlugins.SyreNor.SweepExplorerSettings().GetXmlString(),
                "(?s)<SweepExplorerAverageDisplaySettings>.*</SweepExplorerAverageDisplaySettings>", "");
            Assert.True(ExplorerPlugins.SyreNor.SweepExplorerSettings.FromXmlString(older, out var read).IsOK());
            Assert.NotNull(read.SweepExplorerAverageDisplaySettings);
        }
        [Fact]
        public void AddedResolutionKeepsOrderAndSelection()
        {
            // Starting at 50, adding 30 succeeds, adding 30 again is refused, and 40 with a last
            // argument of 0 is refused. The selection stays at 50, and one Decrement then moves it
            // to 30.
            var interval = new AlvaLio.AngularVelocityResolutionInterval(50);
            Assert.True(interval.AddResolutionInterval(30, "±30 °/s", "°/s", 1));
            Assert.False(interval.AddResolutionInterval(30, "other", "°/s", 1));
            Assert.False(interval.AddResolutionInterval(40, "±40 °/s", "°/s", 0));
            Assert.Equal(50, interval.ActualValueBaseUnit);

            interval.Decrement();
            Assert.Equal(30, interval.ActualValueBaseUnit);

            // Starting from 1000, SetToNearestResolutionIntervalOf with the interval above is
            // expected to give 10.
            var nearest = new AlvaLio.AngularVelocityResolutionInterval(1000);
            nearest.SetToNearestResolutionIntervalOf(interval);
            Assert.Equal(10, nearest.ActualValueBaseUnit);
        }

        [Fact]
        public void TimeLabelsInHoursMinutesSeconds()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var formatter = new TimeAxisLabelFormatter();

            // 75 s is expected as 0:1:15 and 3725.5 s as 1:2:5.5, with unpadded fields, and a
            // negative value gets a leading minus.
            Assert.Equal("0:1:15", formatter.FormatLabel(75.0));
            Assert.Equal("1:2:5.5", formatter.FormatLabel(3725.5));
            Assert.Equal("-0:0:30", formatter.FormatLabel(-30.0));

            // In milliseconds mode, 0.0123 prints as 12.3 on the cursor label.
            formatter.TimeFormat = TimeAxisLabelFormatter.TimeFormatType.MilliSeconds;
            Assert.Equal("12.3", formatter.FormatCursorLabel(0.0123));
        }

        [Fact]
        public void ParametersGroupedOncePerUnit()
        {
            // Four sweep parameters are expected to yield three groups, each listed once, in the
            // order asserted below.
            var sweepGroups = AlvaLio.SweepAnalyzerParameterDisplay.DisplayGroupHelper.GetDisplayGroups(new List<EnSweepAnalyzerParameter>
            {
                EnSweepAnalyzerParameter.Pause, EnSweepAnalyzerParameter.StartOffset, EnSweepAnalyzerParameter.Stimulus, EnSweepAnalyzerParameter.Gain
            });
            Assert.Equal(new[]
            {
                AlvaLio.SweepAnalyzerParameterDisplay.DisplayGroup.Time, AlvaLio.SweepAnalyzerParameterDisplay.DisplayGroup.Voltage,
                AlvaLio.SweepAnalyzerParameterDisplay.DisplayGroup.Dimensionless
            }, sweepGroups);

            // Three spike parameters are expected to yield two groups, Number then Time.
            var spikeGroups = AlvaLio.SpikeAnalyzerDisplay.SpikeAnalyzerDisplayGroupHelper.GetDisplayGroups(new List<EnAllSpikeAnalyzerParameter>
            {
                EnAllSpikeAnalyzerParameter.NumberOfSpikes, EnAllSpikeAnalyzerParameter.ISI, EnAllSpikeAnalyzerParameter.SpikeCount
            });
            Assert.Equal(new[] { AlvaLio.SpikeAnalyzerDisplay.DisplayGroup.Number, AlvaLio.SpikeAnalyzerDisplay.DisplayGroup.Time }, spikeGroups);
        }
    }
}
