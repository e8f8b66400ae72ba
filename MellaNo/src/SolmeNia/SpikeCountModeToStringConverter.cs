/*
 * Converts the burst detector's spike counting mode to a display label and back for WPF bindings.
 * Both directions use the same three labels, so each named mode survives a round trip.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using NetworkBurstDetectorAlgorithm = Branelor.NeuroTools.NetworkBurstDetectorAlgorithm;

namespace MellaNo.SolmeNia
{
    internal class SpikeCountModeToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null gets the same label as enNoSpikeCounting, so converting that label back yields
            // enNoSpikeCounting rather than null.
            if (value == null)
                return "No Spike Counting";

            // Any value that is not this enum type, such as a boxed integer, throws instead of
            // being cast.
            if (!(value is NetworkBurstDetectorAlgorithm.enSpikeCountMode))
                throw new ArgumentException();

            switch ((NetworkBurstDetectorAlgorithm.enSpikeCountMode)value)
            {
                case NetworkBurstDetectorAlgorithm.enSpikeCountMode.enNoSpikeCounting:
                    return "No Spike Counting";
                case NetworkBurstDetectorAlgorithm.enSpikeCountMode.enOnlyInBursts:
                    return "Only in Bursts";
                case NetworkBurstDetectorAlgorithm.enSpikeCountMode.enAllInDuration:
                    return "All in Duration";
                default:
                    // Enum values outside the three named members, such as an integer cast to the
                    // enum, throw.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string))
                throw new ArgumentException();

            // Matching is exact and case-sensitive, so any label changed in Convert must be
            // changed here too.
            switch ((string) value)
            {
                case "No Spike Counting":
                    return NetworkBurstDetectorAlgorithm.enSpikeCountMode.enNoSpikeCounting;
                case "Only in Bursts":
                    return NetworkBurstDetectorAlgorithm.enSpikeCountMode.enOnlyInBursts;
                case "All in Duration":
                    return NetworkBurstDetectorAlgorithm.enSpikeCountMode.enAllInDuration;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion
    }
}
