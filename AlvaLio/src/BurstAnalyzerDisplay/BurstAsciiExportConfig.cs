/*
 * Holds the user's choices for burst ASCII export as four sections: per-burst columns,
 * per-network-burst columns, and an aggregated summary of each. Every section has its own enabled
 * flag and per-column flags. The section objects raise a change notification on every property
 * set, so the dialog view model can bind to them and listen to them. CreateFromViewModel then
 * gathers those sections, the ASCII format and the sorted selected electrodes into one
 * BurstAsciiExportConfig. GetNumberOfEnabledExports counts how many sections are switched on.
 */
using System.Collections.Generic;

using WpfTools.MVVM;

using GalteLio.Parameter;

namespace AlvaLio.BurstAnalyzerDisplay
{
    public class BurstAsciiExportConfig
    {
        public const string BurstFileSuffix = "Bursts";
        public const string NetworkBurstFileSuffix = "NetworkBursts";
        public const string BurstAggregatedFileSuffix = "Bursts_Aggregated";
        public const string NetworkBurstAggregatedFileSuffix = "NetworkBursts_Aggregated";

        /// <summary>
        /// A private constructor means instances come only from code inside this class, which in
        /// practice is CreateFromViewModel and its object initializer.
        /// </summary>
        private BurstAsciiExportConfig() { }
        
        public BurstExportConfig BurstExportConfig { get; set; }
        public BurstExportConfig NetworkBurstExportConfig { get; set; }
        public AggregatedBurstExportConfig AggregatedBurstExportConfig { get; set; }
        public AggregatedBurstExportConfig AggregatedNetworkBurstExportConfig { get; set; }

        /// <summary>
        /// Electrode keys of the buttons in Select state, in ascending order, as built by the view
        /// model's GetSelectedElectrodes.
        /// </summary>
        public List<int> Electrodes { get; set; }
        public EnAsciiFormat AsciiFormat { get; set; }

        /// <summary>
        /// The four section properties receive the very objects the view model holds, because these
        /// are class references and are not copies. Toggling a checkbox in the dialog after this
        /// call therefore still changes what this config reports. A null view model throws
        /// NullReferenceException on the first member access.
        /// </summary>
        public static BurstAsciiExportConfig CreateFromViewModel( BurstAsciiExportDialogViewModel vm )
        {
            return new BurstAsciiExportConfig
                   {
                       BurstExportConfig = vm.BurstExportConfig,
                       NetworkBurstExportConfig = vm.NetworkBurstExportConfig,
                       AggregatedBurstExportConfig = vm.AggregatedBurstExportConfig,
                       AggregatedNetworkBurstExportConfig = vm.AggregatedNetworkBurstExportConfig,
                       AsciiFormat = vm.AsciiFormat,
                       Electrodes = vm.GetSelectedElectrodes()
                   };
            
        }

        /// <summary>
        /// Returns 0 to 4, one for each section whose Enabled is true. For example, with all
        /// defaults it returns 4, and after turning off only the aggregated network section it
        /// returns 3. Any section left null throws here.
        /// </summary>
        public int GetNumberOfEnabledExports()
        {
            int count = 0;
            if( this.BurstExportConfig.Enabled ) count++;
            if( this.NetworkBurstExportConfig.Enabled ) count++;
            if( this.AggregatedBurstExportConfig.Enabled ) count++;
            if( this.AggregatedNetworkBurstExportConfig.Enabled ) count++;
            return count;
        }
    }

    /// <summary>
    /// Column flags for one list of bursts, used both for single-electrode bursts and for network
    /// bursts. Each setter stores the value and raises OnChanged even when the value is unchanged.
    /// The dialog view model forwards that notification as a change of the whole section.
    /// </summary>
    public class BurstExportConfig : ViewModelBase
    {
        private bool timeStamp;
        private bool duration;
        private bool spikeCount;
        private bool spikeRate;
        private bool interBurstInterval;
        private bool enabled;

        public bool Enabled
        {
            get => this.enabled;
            set
            {
                enabled = value;
                this.OnChanged( nameof( this.Enabled ) );
            }
        }

        public bool TimeStamp
        {
            get => timeStamp;
            set
            {
                timeStamp = value;
                OnChanged( nameof(TimeStamp) );
            }
        }

        public bool Duration
        {
            get => duration;
            set
            {
                duration = value;
                OnChanged( nameof(Duration) );
            }
        }

        public bool SpikeCount
        {
            get => spikeCount;
            set
            {
                spikeCount = value;
                OnChanged( nameof(SpikeCount) );
            }
        }

        public bool SpikeRate
        {
            get => spikeRate;
            set
            {
                spikeRate = value;
                OnChanged( nameof(SpikeRate) );
            }
        }

        public bool InterBurstInterval
        {
            get => interBurstInterval;
            set
            {
                interBurstInterval = value;
                OnChanged( nameof(InterBurstInterval) );
            }
        }

        /// <summary>
        /// Everything starts enabled. The setters fire OnChanged here, but the view model
        /// subscribes only after construction, so these initial notifications are not forwarded.
        /// </summary>
        public BurstExportConfig()
        {
            this.Enabled = true;
            this.TimeStamp = true;
            this.Duration = true;
            this.SpikeCount = true;
            this.SpikeRate = true;
            this.InterBurstInterval = true;
        }

        /// <summary>
        /// Maps only Duration, SpikeCount, SpikeRate and InterBurstInterval to their flags. Every
        /// other enum value, including any that TimeStamp might correspond to, throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public bool IsParameterActive( EnBurstAnalyzerParameter parameter )
        {
            switch( parameter )
            {
                case EnBurstAnalyzerParameter.Duration:
                    return this.Duration;
                case EnBurstAnalyzerParameter.SpikeCount:
                    return this.SpikeCount;
                case EnBurstAnalyzerParameter.SpikeRate:
                    return this.SpikeRate;
                case EnBurstAnalyzerParameter.InterBurstInterval:
                    return this.InterBurstInterval;
                default:
                    throw new System.ArgumentOutOfRangeException( nameof(parameter), parameter, null );
            }
        }
    }

    /// <summary>
    /// Column flags for the summary statistics of one burst kind. It follows the same
    /// set-then-notify pattern as BurstExportConfig but offers no enum lookup.
    /// </summary>
    public class AggregatedBurstExportConfig : ViewModelBase
    {
        private bool enabled;
        private bool totalBurstCount;
        private bool totalSpikeCount;
        private bool meanBurstDuration;
        private bool meanSpikesInBursts;
        private bool percentageSpikesInBurst;
        private bool meanInterBurstInterval;
        private bool meanSpikeRate;

        public bool Enabled
        {
            get => this.enabled;
            set
            {
                this.enabled = value;
                this.OnChanged( nameof(this.Enabled) );
            }
        }

        public bool TotalBurstCount
        {
            get => this.totalBurstCount;
            set
            {
                this.totalBurstCount = value;
                this.OnChanged( nameof(this.TotalBurstCount) );
            }
        }

        public bool TotalSpikeCount
        {
            get => this.totalSpikeCount;
            set
            {
                this.totalSpikeCount = value;
                this.OnChanged( nameof(this.TotalSpikeCount) );
            }
        }

        public bool MeanBurstDuration
        {
            get => this.meanBurstDuration;
            set
            {
                this.meanBurstDuration = value;
                this.OnChanged( nameof(this.MeanBurstDuration) );
            }
        }

        public bool MeanSpikesInBursts
        {
            get => this.meanSpikesInBursts;
            set
            {
                this.meanSpikesInBursts = value;
                this.OnChanged( nameof(this.MeanSpikesInBursts) );
            }
        }

        public bool MeanSpikeRate
        {
            get => this.meanSpikeRate;
            set
            {
                this.meanSpikeRate = value;
                this.OnChanged( nameof(this.MeanSpikeRate) );
            }
        }

        public bool PercentageSpikesInBurst
        {
            get => percentageSpikesInBurst;
            set
            {
                percentageSpikesInBurst = value;
                OnChanged( nameof(PercentageSpikesInBurst) );
            }
        }

        public bool MeanInterBurstInterval
        {
            get => meanInterBurstInterval;
            set
            {
                meanInterBurstInterval = value;
                this.OnChanged( nameof(MeanInterBurstInterval) );
            }
        }

        /// <summary>
        /// As with the per-burst section, every summary column and the section itself start
        /// switched on.
        /// </summary>
        public AggregatedBurstExportConfig()
        {
            this.Enabled = true;
            this.TotalBurstCount = true;
            this.TotalSpikeCount = true;
            this.MeanBurstDuration = true;
            this.MeanSpikesInBursts = true;
            this.MeanInterBurstInterval = true;
            this.PercentageSpikesInBurst = true;
            this.MeanSpikeRate = true;
        }
    }
}
