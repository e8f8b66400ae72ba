/*
 * Keeps one line series for a chart and fills it from chunks of raw integer samples. The
 * constructor builds a single series with evenly spaced X values and keeps a typed reference to it
 * in dataSeries. AddData converts each chunk into physical values in the reused buffer y and
 * appends them while holding syncLock. Three flags, set once in the constructor, expose the chosen
 * rendering options, and FallbackType picks the render surface type from one of them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using GalteLio;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Drawing.HighQualityRasterizer;
using SciChart.Drawing.HighSpeedRasterizer;

namespace AlvaLio
{
  public class DaqTraceDisplayViewModel : Common.TraceDisplayViewModelBase
  {
    #region Constructors

    public DaqTraceDisplayViewModel(bool enableAccelerator, bool enableImpossibleMode, bool enableHighQuality)
    {
      IsAcceleratorEnabled = enableAccelerator;
      IsImpossibleModeEnabled = enableImpossibleMode;
      IsHighQuality = enableHighQuality;

      RenderableSeriesViewModels = new ObservableCollection<IRenderableSeriesViewModel>
      {
        new LineRenderableSeriesViewModel
        {
          // X comes from position alone: sample n lands at n × 1/10000, and the FIFO holds 10000
          // points, so the kept history spans 1.0 on the X axis.
          DataSeries = new UniformXyDataSeries<double>(0) { XStart = 0, XStep = 1.0 / 10000, FifoCapacity = 10000 },
          XAxisId = "DefaultAxisId", 
          YAxisId = "DefaultAxisId",
          Stroke = (Color) Application.Current.TryFindResource("BranelorTrace1")
        },
      };

      // This is a typed view of the same series object, so AddData can call the uniform Append
      // with Y values only.
      dataSeries = new List<UniformXyDataSeries<double>>
      {
        (UniformXyDataSeries<double>) RenderableSeriesViewModels[0].DataSeries,
      };
    }

    #endregion


    #region Properties

    public ObservableCollection<IRenderableSeriesViewModel> RenderableSeriesViewModels { get; set; }

    public bool IsAcceleratorEnabled
    {
      get => isAcceleratorEnabled;
      private set
      {
        isAcceleratorEnabled = value;
        OnChanged(nameof(IsAcceleratorEnabled));
      }
    }

    public bool IsImpossibleModeEnabled
    {
      get => isImpossibleModeEnabled;
      private set
      {
        isImpossibleModeEnabled = value;
        OnChanged(nameof(IsImpossibleModeEnabled));
      }
    }

    public bool IsHighQuality
    {
      get => isHighQuality;
      private set
      {
        isHighQuality = value;
        OnChanged(nameof(FallbackType));
      }
    }

    public Type FallbackType => IsHighQuality ? typeof(HighQualityRenderSurface) : typeof(HighSpeedRenderSurface);

    private bool isAcceleratorEnabled;
    private bool isImpossibleModeEnabled;
    private bool isHighQuality;
    #endregion


    #region Methods

    protected readonly List<UniformXyDataSeries<double>> dataSeries;
    private double[] y = Array.Empty<double>();

    public readonly object syncLock = new object();
    private void InitBuffer(int length)
    {
      y = new double[length];
    }

    public void AddData(int index, Branelor.DataStream.DataChunk<int> dataChunk,
      ChannelCalibrationData calibrationData,
      bool ge2100OffsetCorrection)
    {
      lock (syncLock)
      {
        // The buffer is reallocated only when the chunk length changes, so chunks of equal length
        // reuse one array.
        if (dataChunk.Data.Length != y.Length)
        {
          InitBuffer(dataChunk.Data.Length);
        }

        // Example: raw 1500, offset 500 with correction on and factor 0.01 give (1500 − 500) ×
        // 0.01 = 10. With correction off the offset is 0 and the result is 15.
        int offSet = ge2100OffsetCorrection ? calibrationData.Offset : 0;

        for (int i = 0; i < dataChunk.Data.Length; i++)
          y[i] = (dataChunk.Data[i] - offSet) * calibrationData.ConversionFactor;

        dataSeries[index].Append(y);
      }
    }

    #endregion
  }
}
