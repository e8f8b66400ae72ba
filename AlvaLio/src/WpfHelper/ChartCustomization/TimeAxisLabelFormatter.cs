/*
 * SciChart label provider that reads each axis value as a number of seconds and writes it in the
 * style chosen by TimeFormat. Tick labels and cursor labels both go through FormatString, so they
 * always match. Subclasses change only how a value becomes seconds, by overriding
 * GetTimeInSecondsFromValue. Every style formats with string.Format under the current culture.
 */
using System;
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace AlvaLio.WpfHelper.ChartCustomization
{
    public class TimeAxisLabelFormatter : LabelProviderBase
    {
        public enum TimeFormatType
        {
            HoursMinutesSeconds = 0,
            MilliSeconds,
            Seconds,
            TimeIntervalRounded,
        }
        
        public TimeAxisLabelFormatter()
        {
            TimeFormat = TimeFormatType.HoursMinutesSeconds;
        }

        public TimeFormatType TimeFormat { get; set; }

        /// <summary>
        /// Convert.ChangeType needs a value convertible to double; other values throw here.
        /// </summary>
        protected virtual double GetTimeInSecondsFromValue(IComparable dataValue)
        {
            return (double)Convert.ChangeType(dataValue, typeof(double));
        }

        public override ITickLabelViewModel CreateDataContext(IComparable dataValue)
        {
            // Uses the view model without an exponent part for every tick label this provider
            // creates.
            var tickLabel = new BranelorNumericTickLabelViewModel();

            return UpdateDataContext(tickLabel, dataValue);
        }

        public override string FormatLabel(IComparable dataValue)
        {
            return FormatString(dataValue);
        }

        private string FormatString(IComparable dataValue)
        {
            double value = GetTimeInSecondsFromValue(dataValue);

            switch (TimeFormat)
            {
                case TimeFormatType.HoursMinutesSeconds:
                    {
                        return StringFormatHms(value);
                    }

                case TimeFormatType.MilliSeconds:
                    {
                        return StringFormatMs(value);
                    }

                case TimeFormatType.Seconds:
                    {
                        // G5 keeps five significant digits: 12.34567 becomes "12.346".
                        return string.Format("{0:G5}", value);
                    }

                case TimeFormatType.TimeIntervalRounded:
                    {
                        return StringFormatRounded(value);
                    }

                // Reached by enum values outside the four named members.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Writes hours:minutes:seconds without zero padding: 3725.5 gives 1 hour, with 125.5 s
        /// left, then 2 minutes, with 5.5 s left, so "1:2:5.5". Under an hour the hours show as 0
        /// and under a minute the minutes also show as 0, so -45 gives "-0:0:45".
        /// </summary>
        private static string StringFormatHms(double timeInSeconds)
        {
            var time = timeInSeconds;
            string sign;

            if (time < 0)
            {
                sign = "-";
            }
            else
            {
                sign = string.Empty;
            }

            // The sign is taken off first so the floor divisions work on a positive value, and it
            // is written back in front of the result.
            var timeAbs = Math.Abs(timeInSeconds);
            var seconds = timeAbs;

            if (seconds < 60)
            {
                return string.Format("{0}0:0:{1:G5}", sign, seconds);
            }

            if (seconds < 3600)
            {
                var minutes = (int)Math.Floor(seconds / 60);
                seconds = seconds - (minutes * 60);
                return string.Format("{0}0:{1:D}:{2:G5}", sign, minutes, seconds);
            }

            var hours = (int)Math.Floor(seconds / 3600);
            seconds = seconds - (hours * 3600);

            var minutes1 = (int)Math.Floor(seconds / 60);
            seconds = seconds - (minutes1 * 60);
            return string.Format("{0}{1:D}:{2:D}:{3:G5}", sign, hours, minutes1, seconds);
        }

        private static string StringFormatMs(double timeInSeconds)
        {
            // Multiplies seconds by 1000, so 0.0125 gives "12.5".
            timeInSeconds = timeInSeconds * 1000;

            return string.Format("{0:G5}", timeInSeconds);
        }

        /// <summary>
        /// The value in the largest unit below its size, with one decimal: 0.0123 gives "12.3 ms",
        /// 2.5 gives "2.5 s", 150 gives "2.5 min" and 5400 gives "1.5 h".
        /// </summary>
        private static string StringFormatRounded(double timeInSeconds)
        {
            double timeAbs = Math.Abs(timeInSeconds);
            // Zero fails the first test and so prints as "0 s", not "0 ms". The branch is chosen
            // on the absolute value, but the printed number keeps its sign, so -0.5 gives "-500
            // ms".
            if (timeAbs > 0 && timeAbs < 1)
                return string.Format("{0:0.#} ms", timeInSeconds * 1000);
            if (timeAbs < 60)
                return string.Format("{0:0.#} s", timeInSeconds);
            if (timeAbs < 3600)
                return string.Format("{0:0.#} min", timeInSeconds / 60);
            return string.Format("{0:0.#} h", timeInSeconds / 3600);
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            return FormatString(dataValue);
        }
    }
}
