/*
 * Attaches a fixed sample timestamp and a settable selection flag to a SciChart data point as its
 * point metadata.
 */
using System.ComponentModel;

using SciChart.Charting.Model.DataSeries;

namespace AlvaLio.SpikeSorterDisplay
{
    public class TimeStampMetadata : IPointMetadata, INotifyPropertyChanged
    {
        public long TimeStamp { get; }

        public TimeStampMetadata(long timeStamp)
        {
            TimeStamp = timeStamp;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public bool IsSelected { get; set; }
    }
}
