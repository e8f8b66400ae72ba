/*
 * Drives a chart of three channels (X, Y, Z) that share one time axis, each held in a FIFO-limited
 * series. AddData turns a raw packet into times in seconds and scaled values, using SampleRate and
 * AdcStepFactor, and appends them unless the view is offline. The FIFO capacity follows the
 * selected time window times the sample rate, so changing either resizes all three series.
 * OfflineMode follows the parent's acquisition state; going online clears the series and resets
 * the value range to span symmetrically around zero.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Branelor.DataStream;
using AlvaLio.DaqDisplay;
using AlvaLio.WpfHelper.ChartCustomization;
using SciChart.Charting.HistoryManagers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;
using WpfTools.MVVM;

namespace AlvaLio
{
  public class InertialDataViewModel : ViewModelBase
  {
    #region Members

    private double[] time;
    private double[] value_x;
    private double[] value_y;
    private double[] value_z;
    public readonly long timeBase = 1000000;

    private IXyDataSeries<double, double> x;
    private IXyDataSeries<double, double> y;
    private IXyDataSeries<double, double> z;
    private decimal sampleRate;
    private double adcStepFactorDbl;
    private decimal adcStepFactor;
    private int fifoSize;

    private TimeAxisLabelFormatter timeAxisLabelFormatter;

    private InertialTimeResolutionInterval timeResolutionInterval;
    protected Common.ResolutionIntervalBase inertialValueResolution;
    protected DoubleRange inertialValueRange;

    private bool offlineMode;
    #endregion


    #region Constructors

    public InertialDataViewModel(Tuple<int, int, int> channelIDs,
      Tuple<string, string, string> channelDisplayLabel,
      InertialTimeResolutionInterval timeResolution, Common.ResolutionIntervalBase valueResolution)
    {
      // This is set on the field, not through FifoSize, because that setter writes into x, y and
      // z, which do not exist yet.
      fifoSize = 10000;
      this.channelIDs = new Tuple<int, int, int>(channelIDs.Item1, channelIDs.Item2, channelIDs.Item3);

      X = new XyDataSeries<double, double>
      {
        SeriesName = channelDisplayLabel.Item1,
        FifoCapacity = fifoSize
      };

      Y = new XyDataSeries<double, double>
      {
        SeriesName = channelDisplayLabel.Item2,
        FifoCapacity = fifoSize
      };

      Z = new XyDataSeries<double, double>
      {
        SeriesName = channelDisplayLabel.Item3,
        FifoCapacity = fifoSize
      };

      ZoomHistoryManager = new ZoomHistoryManager();

      timeResolutionInterval = timeResolution;
      timeAxisLabelFormatter = new TimeAxisLabelFormatter();

      inertialValueResolution = valueResolution;
      if (valueResolution == null)
      {
        inertialValueRange = new DoubleRange();
      }
      else
      {
        // The range is symmetric around zero: a base-unit value of 2 gives −2 to 2.
        inertialValueRange = new DoubleRange((double) -inertialValueResolution.ActualValueBaseUnit,
          (double) inertialValueResolution.ActualValueBaseUnit);
      }
    }

    #endregion


    #region Public methods

    public void ParentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only the parent's acquisition flag matters here. Stopping acquisition turns offline mode
      // on, and starting it turns offline mode off, which clears the plotted data.
      if (string.Equals(e.PropertyName, "IsDataAcquisitionRunning") && sender is DaqDisplayViewModel viewModel)
        OfflineMode = !viewModel.IsDataAcquisitionRunning;
    }

    #endregion


    #region Properties

    public IXyDataSeries<double, double> X
    {
      get => x;
      set
      {
        x = value;
        OnChanged(nameof(X));
      }
    }

    public IXyDataSeries<double, double> Y
    {
      get => y;
      set
      {
        y = value;
        OnChanged(nameof(Y));
      }
    }

    public IXyDataSeries<double, double> Z
    {
      get => z;
      set
      {
        z = value;
        OnChanged(nameof(Z));
      }
    }

    public decimal SampleRate
    {
      get => sampleRate;
      set
      {
        if (sampleRate == value)
          return;

        sampleRate = value;
        OnChanged(nameof(SampleRate));

        // Example: a 10 s window at 1000 samples per second needs 10000 points. A 5 s window at
        // 333.3 gives 1666.5, which is rounded up to 1667 so the whole window fits.
        FifoSize = (int) Math.Ceiling((decimal) timeResolutionInterval.ActualValueInSecondsD * sampleRate);
      }
    }

    public virtual decimal AdcStepFactor
    {
      get => adcStepFactor;
      set
      {
        if (adcStepFactor == value)
          return;

        adcStepFactor = value;
        // A double copy is kept so AddData can scale every sample without decimal arithmetic.
        adcStepFactorDbl = (double) adcStepFactor;
        OnChanged(nameof(AdcStepFactor));
      }
    }

    public int FifoSize
    {
      get => fifoSize;
      set
      {
        // Negative and unchanged values are ignored. Otherwise the new capacity is pushed into all
        // three series before it is stored and announced.
        if (value < 0)
          return;

        if (value == fifoSize)
          return;

        x.FifoCapacity = value;
        y.FifoCapacity = value;
        z.FifoCapacity = value;

        fifoSize = value;
        OnChanged(nameof(FifoSize));
      }
    }

    public ILabelProvider TimeAxisLabelFormatter => timeAxisLabelFormatter;

    public string TimeResolution
    {
      get => timeResolutionInterval.ActualDescription;
      set
      {
        // Descriptions that are not in the list are ignored without notice. A valid one selects
        // the window, resizes the FIFO to match and announces the three values derived from it.
        if (timeResolutionInterval.ContainsDescription(value))
        {
          timeResolutionInterval.SelectTimeRange(value);
          FifoSize = (int) Math.Ceiling((decimal) timeResolutionInterval.ActualValueInSecondsD * SampleRate);
          OnChanged(nameof(TimeResolution));
          OnChanged(nameof(TimeRangeInterval));
          OnChanged(nameof(TimeInterval));
        }
      }
    }

    public double TimeInterval => timeResolutionInterval.ActualValueInSecondsD;
    /// <summary>
    /// A new range from 0 to the window length in seconds is built on every read.
    /// </summary>
    public IRange TimeRangeInterval => new DoubleRange(0, timeResolutionInterval.ActualValueInSecondsD);

    public List<string> TimeResolutionList => timeResolutionInterval.GetAllDescriptions();


    public string InertialValueResolution => inertialValueResolution.ActualDescription;

    public void IncreaseInertialValueResolution()
    {
      if (inertialValueResolution.HasSuccessor)
      {
        inertialValueResolution++;
        OnChanged(nameof(InertialValueResolution));

        // The existing range object is changed in place, and InertialValueChanged then announces
        // it so bound axes pick up the new bounds.
        inertialValueRange.SetMinMax((double) -inertialValueResolution.ActualValueBaseUnit,
          (double) inertialValueResolution.ActualValueBaseUnit);

        InertialValueChanged();
      }
    }

    public void DecreaseInertialValueResolution()
    {
      if (inertialValueResolution.HasPredecessor)
      {
        inertialValueResolution--;
        OnChanged(nameof(InertialValueResolution));

        inertialValueRange.SetMinMax((double) -inertialValueResolution.ActualValueBaseUnit,
          (double) inertialValueResolution.ActualValueBaseUnit);

        InertialValueChanged();
      }
    }

    public void InertialValueChanged()
    {
      OnChanged(nameof(InertialValueRange));
    }

    public DoubleRange InertialValueRange
    {
      get => inertialValueRange;
      set => inertialValueRange = value;
    }

    public bool OfflineMode
    {
      get => offlineMode;
      set
      {
        // Going online always clears the series and resets the range, even when the view is
        // already online. Going offline only stores the flag, so the data stays visible.
        if (!value)
        {
          Clear();
          if (inertialValueResolution != null)
            inertialValueRange.SetMinMax((double) -inertialValueResolution.ActualValueBaseUnit,
              (double) inertialValueResolution.ActualValueBaseUnit);

          OnChanged(nameof(InertialValueRange));
        }

        offlineMode = value;
        OnChanged(nameof(OfflineMode));
      }
    }

    public IZoomHistoryManager ZoomHistoryManager { get; set; }

    #endregion


    #region Normal Methods

    private Tuple<int, int, int> channelIDs;

    public void SetChannels(Tuple<int, int, int> newChannelIDs)
    {
      // Tuple equality compares the three IDs, so the same channels keep their data. A different
      // set clears the series so points from old and new channels do not mix.
      if (channelIDs.Equals(newChannelIDs))
        return;

      channelIDs = newChannelIDs;
      Clear();
    }

    public virtual void Clear()
    {
      x.Clear(false);
      y.Clear(false);
      z.Clear(false);
    }

    protected virtual void InitBuffer(int length)
    {
      time = new double[length];
      value_x = new double[length];
      value_y = new double[length];
      value_z = new double[length];
    }

    public void AddData(RawDataPacket<int> dataPacket)
    {
      // Packets lacking any of the three channels are skipped.
      if (!new[] {channelIDs.Item1, channelIDs.Item2, channelIDs.Item3}.All(b => dataPacket.Data.ContainsKey(b)))
        return;
      if (OfflineMode)
        return;

      // The buffer length comes from the first channel in the packet. The loop reads that many
      // samples from each selected channel, so all three must hold at least that many.
      if (time == null || time.Length != dataPacket.Data.First().Value.Data.Length)
        InitBuffer(dataPacket.Data.First().Value.Data.Length);

      double samplingPeriod = CaldaNor.Convert.GetSamplingPeriodInMicroSeconds(SampleRate);
      for (int i = 0; i < dataPacket.Data.First().Value.Data.Length; i++)
      {
        // Example: From 2000000 and a period of 1000 give, for i = 3, 2003000 / 1000000 = 2.003.
        time[i] = (dataPacket.From + (i * samplingPeriod)) / timeBase;
        value_x[i] = dataPacket.Data[channelIDs.Item1].Data[i] * adcStepFactorDbl;
        value_y[i] = dataPacket.Data[channelIDs.Item2].Data[i] * adcStepFactorDbl;
        value_z[i] = dataPacket.Data[channelIDs.Item3].Data[i] * adcStepFactorDbl;
      }

      // All three series get the same time array, so their points line up sample for sample.
      X.Append(time, value_x);
      y.Append(time, value_y);
      z.Append(time, value_z);
    }

    #endregion
  }
}
