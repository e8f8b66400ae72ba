/*
 * Builds one SciChartVM per bit, and each one turns that bit's stimulus pulse lines into a step
 * series of (time, value) points. The parent keeps the shared settings, device number and output
 * mode, and pushes mode changes and refreshes down to every child. bitInfos and stimulusInfos are
 * read by the same index. CreateVMs must fill SciChartVMs before CreateVM can replace one entry.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AlvaLio.WpfHelper.ChartCustomization;
using GalteLio.Parameter;
using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Model;
using WpfTools.MVVM;

namespace AlvaLio.DigitalOutGeneratorDisplay
{
  public class DigitalOutGeneratorDisplayViewModel : ViewModelBase
  {
    private readonly DigitalOutGeneratorDisplaySettings digitalOutGeneratorDisplaySettings;
    private bool outputMode;
    private readonly List<StimulusInfo> stimulusInfos;
    private readonly int virtualVirtualDevice;
    private List<BitInfo> bitInfos;
    private IRange<double> xAxisRange;

    public DigitalOutGeneratorDisplayViewModel(int virtualVirtualDevice, List<BitInfo> bitInfos,
      List<StimulusInfo> stimulusInfos, DigitalOutGeneratorDisplaySettings digitalOutGeneratorDisplaySettings,
      bool outputMode)
    {
      this.virtualVirtualDevice = virtualVirtualDevice;
      this.bitInfos = bitInfos;
      this.stimulusInfos = stimulusInfos;
      this.digitalOutGeneratorDisplaySettings = digitalOutGeneratorDisplaySettings;
      this.outputMode = outputMode;
      SciChartVMs = new ObservableCollection<SciChartVM>();
      TimeAxisLabelFormatter = new TimeAxisLabelFormatter();
      // The visible x range starts at 0 and spans the selected interval; the TimeResolution setter
      // recomputes it the same way.
      XAxisRange = new DoubleRange(0, digitalOutGeneratorDisplaySettings.TimeResolutionInterval.ActualValueInSecondsD);
    }

    public ObservableCollection<SciChartVM> SciChartVMs { get; set; }

    public TimeAxisLabelFormatter TimeAxisLabelFormatter { get; }

    public List<string> TimeResolutionList => digitalOutGeneratorDisplaySettings.TimeResolutionInterval.GetAllDescriptions();

    public string TimeResolution
    {
      get => digitalOutGeneratorDisplaySettings.TimeResolutionInterval.ActualDescription;
      set
      {
        // A description the interval does not offer is ignored, leaving the selection and the axis
        // range unchanged.
        if (digitalOutGeneratorDisplaySettings.TimeResolutionInterval.ContainsDescription(value))
        {
          digitalOutGeneratorDisplaySettings.TimeResolutionInterval.SelectTimeRange(value);


          XAxisRange = new DoubleRange(0, digitalOutGeneratorDisplaySettings.TimeResolutionInterval.ActualValueInSecondsD);
        }
      }
    }

    public IRange<double> XAxisRange
    {
      get => xAxisRange;
      set
      {
        xAxisRange = value;
        OnChanged(nameof(XAxisRange));
      }
    }

    /// <summary>
    /// True when any bit on this device uses the Digital instrument. It is re-notified after
    /// CreateVMs and Update, which change what it depends on.
    /// </summary>
    public bool IsAtLeastOneDigitalOutSelected => bitInfos.Any(b => b.VirtualVirtualDevice == virtualVirtualDevice && b.DigitalOutInstrument == EnDigitalOutInstrument.Digital);

    public void CreateVM(int bit)
    {
      SciChartVMs[bit] = new SciChartVM(virtualVirtualDevice, bitInfos[bit], stimulusInfos[bit], outputMode);
    }

    public void CreateVMs(List<BitInfo> bitInfos)
    {
      this.bitInfos = bitInfos;
      SciChartVMs.Clear();
      for (var index = 0; index < this.bitInfos.Count; index++)
      {
        SciChartVMs.Add(new SciChartVM(virtualVirtualDevice, this.bitInfos[index], stimulusInfos[index], outputMode));
      }

      OnChanged(nameof(IsAtLeastOneDigitalOutSelected));
    }

    public void SetOutputMode(bool outputMode)
    {
      this.outputMode = outputMode;
      foreach (var sciChartVM in SciChartVMs)
        sciChartVM.SetOutputMode(outputMode);
    }

    public void Update()
    {
      foreach (var sciChartVM in SciChartVMs)
        sciChartVM.Update();
      OnChanged(nameof(IsAtLeastOneDigitalOutSelected));
    }
  }

  public class SciChartVM : ViewModelBase
  {
    private readonly BitInfo bitInfo;
    private readonly int selectedVirtualVirtualDevice;
    private readonly StimulusInfo stimulusInfo;
    private bool outputMode;

    public SciChartVM(int selectedVirtualVirtualDevice, BitInfo bitInfo, StimulusInfo stimulusInfo, bool outputMode)
    {
      this.selectedVirtualVirtualDevice = selectedVirtualVirtualDevice;
      this.bitInfo = bitInfo;
      this.stimulusInfo = stimulusInfo;
      this.outputMode = outputMode;
      UpdateData(stimulusInfo);
    }

    public IDataSeries<double, double> SyncData { get; set; }

    /// <summary>
    /// A hidden bit still gets a SciChartVM, so indices keep matching bits; it has an empty series,
    /// no name and zero heights.
    /// </summary>
    public bool IsVisible => bitInfo.DigitalOutInstrument == EnDigitalOutInstrument.Digital && bitInfo.VirtualVirtualDevice == selectedVirtualVirtualDevice;

    /// <summary>
    /// Output mode counts from one, otherwise from zero: bit 0 shows as "DigOut 1" or as "Bit 0".
    /// </summary>
    public string Name => IsVisible ? (outputMode ? "DigOut " : "Bit ") + (outputMode ? bitInfo.Bit + 1 : bitInfo.Bit) : string.Empty;

    public int Height1 => IsVisible ? 50 : 0;

    public int Height2 => IsVisible ? 10 : 0;

    private void UpdateData(StimulusInfo stimulusInfo)
    {
      SyncData = new XyDataSeries<double, double>();
      // pos runs on across all top-level lines, so lines and groups are drawn one after another.
      var pos = 0d;

      for (var line = 0; line < stimulusInfo.DigitalOutPulseLines.Count; line++)
        if (bitInfo.DigitalOutInstrument == EnDigitalOutInstrument.Digital && bitInfo.VirtualVirtualDevice == selectedVirtualVirtualDevice)
        {
          var groups = stimulusInfo.Groups.Where(g => g.Begin == line).ToList();
          if (groups.Any())
          {
            var g = groups.First();
            var end = g.End ?? g.Begin + 1;
            var tmp = new List<DigitalOutPulseLine>();
            for (var index = line; index <= end; index++)
              tmp.Add(stimulusInfo.DigitalOutPulseLines[index]);
            var rep = g.Repeat ?? 1;
            for (var i = 0; i < rep; i++)
            foreach (var t in tmp)
              AppendDigitalOutPulseLine(t, ref pos);
            // Jumping to end lets the loop resume after the group, so its lines are not played
            // again singly.
            line = end;
          }
          else
          {
            AppendDigitalOutPulseLine(stimulusInfo.DigitalOutPulseLines[line], ref pos);
          }
        }
    }

    private void AppendDigitalOutPulseLine(DigitalOutPulseLine digitalOutPulseLine, ref double pos)
    {
      for (var i = 0; i < digitalOutPulseLine.RowRepeat.GetValueOrDefault(1); i++)
      {
        foreach (var digitalOutPulse in digitalOutPulseLine.DigitalOutPulses)
        {
          // A pulse missing a duration or a value adds no point and does not move pos.
          if (digitalOutPulse.Duration == null)
            continue;
          if (digitalOutPulse.Value == null)
            continue;
          SyncData.Append(pos, digitalOutPulse.Value!.Value);
          // pos grows by Duration times UnitFactor divided by 1,000,000; for example Duration 500
          // with UnitFactor 1000 adds 0.5.
          pos += (double)digitalOutPulse.Duration.Value * (double)digitalOutPulse.UnitFactor / 1000000.0;
        }
      }

      // A closing point at the end time with the last level gives the final pulse its width. It is
      // added after every line, so back-to-back lines share an x value.
      if (SyncData.Count > 0)
        SyncData.Append(pos, SyncData.YValues.Last());
    }

    public void SetOutputMode(bool outputMode)
    {
      this.outputMode = outputMode;
      OnChanged(nameof(Name));
    }

    public void Update()
    {
      OnChanged(nameof(IsVisible));
      OnChanged(nameof(Height1));
      OnChanged(nameof(Height2));
      UpdateData(stimulusInfo);
    }
  }
}
