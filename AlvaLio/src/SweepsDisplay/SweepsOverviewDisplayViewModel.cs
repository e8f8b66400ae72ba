namespace AlvaLio.SweepsDisplay
{
    using BranelorSDK.Core.Instruments.Accessories.VisualAppearance;
    using Branelor.MeaConfigurations;
    using AlvaLio.Common;
    using GalteLio;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using WpfTools.MVVM;

    /// <summary>
    /// The Sweeps overview display view model.
    /// </summary>
    public class SweepsOverviewDisplayViewModel : ViewModelBase
    {
        /// <summary>
        /// The idx channel id to display VM.
        /// </summary>
        private readonly Dictionary<int, List<SweepsTraceDisplayViewModel>> idxChannelIdToDisplayVM;

        /// <summary>
        /// Holds the current Theme for the GUI.
        /// </summary>
        private Theme _currentGuiTheme;

        /// <summary>
        /// The rows.
        /// </summary>
        private int rows;

        /// <summary>
        /// The columns.
        /// </summary>
        private int columns;

        /// <summary>
        /// The pre trigger.
        /// </summary>
        private long preTrigger;

        /// <summary>
        /// The show mean.
        /// </summary>
        private bool showMean;

        /// <summary>
        /// The image source.
        /// </summary>
        private string imageSource;

        /// <summary>
        /// The click point 1.
        /// </summary>
        public Point? clickPoint1 = null;

        /// <summary>
        /// The click point 2.
        /// </summary>
        public Point? clickPoint2 = null;

        /// <summary>
        /// The ch 1.
        /// </summary>
        public string ch1 = string.Empty;

        /// <summary>
        /// The ch 2.
        /// </summary>
        public string ch2 = string.Empty;

        /// <summary>
        /// The scale x.
        /// </summary>
        private double scaleX;

        /// <summary>
        /// The scale y.
        /// </summary>
        private double scaleY;

        /// <summary>
        /// The translate x.
        /// </summary>
        private double translateX;

        /// <summary>
        /// The translate y.
        /// </summary>
        private double translateY;

        /// <summary>
        /// The display layout.
        /// </summary>
        private DisplayElectrodeArrayLayout displayLayout;

        /// <summary>
        /// Initializes a new instance of the <see cref="SweepsOverviewDisplayViewModel"/> class.
        /// </summary>
        public SweepsOverviewDisplayViewModel()
        {
            this.SweepsDisplayItems = new ObservableCollection<SweepsTraceDisplayViewModel>();
            this.idxChannelIdToDisplayVM = new Dictionary<int, List<SweepsTraceDisplayViewModel>>();
            // Starts as a 1x1 grid with an identity image transform until SetLayout and an image
            // are supplied.
            this.Rows = 1;
            this.Columns = 1;
            this.preTrigger = 0;
            this.ImageSource = string.Empty;
            this.ScaleX = 1;
            this.ScaleY = 1;
            this.TranslateX = 0;
            this.TranslateY = 0;
        }

        /// <summary>
        /// Occurs when This DisplayControl is selected.
        /// </summary>
        public event Action<DisplayIdent> EvtChannelDisplaySelected;

        /// <summary>
        /// Gets or sets the sweeps display items.
        /// </summary>
        public ObservableCollection<SweepsTraceDisplayViewModel> SweepsDisplayItems { get; set; }

        /// <summary>
        /// Gets or sets the current gui theme.
        /// </summary>
        public Theme CurrentGuiTheme
        {
            get
            {
                return this._currentGuiTheme;
            }

            set
            {
                this._currentGuiTheme = value;
                // Setting the theme pushes it to the mapped cells straight away; cells created by
                // a later SetLayout are not given it here.
                this.UpdateGuiTheme();
            }
        }

        /// <summary>
        /// Gets or sets the rows.
        /// </summary>
        public int Rows
        {
            get => this.rows;

            set
            {
                this.rows = value;
                this.OnChanged("Rows");
            }
        }

        /// <summary>
        /// Gets or sets the columns.
        /// </summary>
        public int Columns
        {
            get => this.columns;

            set
            {
                this.columns = value;
                this.OnChanged("Columns");
            }
        }

        /// <summary>
        /// Sets the overlay number.
        /// </summary>
        public int OverlayNumber
        {
            set
            {
                // Only cells mapped to a channel are updated, because the dictionary never holds
                // the placeholders.
                foreach (var list in this.idxChannelIdToDisplayVM.Values)
                {
                    foreach (var vm in list)
                    {
                        vm.OverlayNumber = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether show mean.
        /// </summary>
        public bool ShowMean
        {
            get => this.showMean;

            set
            {
                // Applies only to the items already present. Items created by a later SetLayout do
                // not pick up this value.
                this.showMean = value;
                foreach (var vm in this.SweepsDisplayItems)
                {
                    vm.ShowMean = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether show mean +/- StdDev.
        /// </summary>
        public bool ShowMeanPlusMinusStdDev
        {
            // This shares the showMean field with ShowMean, so either setter overwrites the value
            // the other getter returns.
            get => this.showMean;

            set
            {
                this.showMean = value;
                foreach (var vm in this.SweepsDisplayItems)
                {
                    vm.ShowMeanPlusMinusStdDev = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the image source.
        /// </summary>
        public string ImageSource
        {
            get => this.imageSource;

            set
            {
                this.imageSource = value;
                this.OnChanged("ImageSource");
            }
        }

        /// <summary>
        /// Gets or sets the scale x.
        /// </summary>
        public double ScaleX
        {
            get
            {
                return this.scaleX;
            }

            set
            {
                this.scaleX = value;
                this.OnChanged("ScaleX");
            }
        }

        /// <summary>
        /// Gets or sets the scale y.
        /// </summary>
        public double ScaleY
        {
            get
            {
                return this.scaleY;
            }

            set
            {
                this.scaleY = value;
                this.OnChanged("ScaleY");
            }
        }

        /// <summary>
        /// Gets or sets the translate x.
        /// </summary>
        public double TranslateX
        {
            get
            {
                return this.translateX;
            }

            set
            {
                this.translateX = value;
                this.OnChanged("TranslateX");
            }
        }

        /// <summary>
        /// Gets or sets the translate y.
        /// </summary>
        public double TranslateY
        {
            get
            {
                return this.translateY;
            }

            set
            {
                this.translateY = value;
                this.OnChanged("TranslateY");
            }
        }

        /// <summary>
        /// Called when [evt channel display selected].
        /// </summary>
        /// <param name="obj">The object.</param>
        public void OnEvtChannelDisplaySelected(DisplayIdent obj)
        {
            // Raised only when the owning view calls this method; nothing in this class raises the
            // event by itself.
            this.EvtChannelDisplaySelected?.Invoke(obj);
        }
        
        /// <summary>
        /// Clears all data.
        /// </summary>
        public void ClearAllData()
        {
            foreach (var sdvm in this.SweepsDisplayItems)
            {
                sdvm.ClearAllData();
            }
        }

        /// <summary>
        /// Adds the segment data.
        /// </summary>
        /// <param name="segment">The segment.</param>
        /// <param name="electrodeSampleRate">The electrode sample rate.</param>
        /// <param name="gainValues">The gain values.</param>
        public void AddSegmentData(Branelor.DataStream.DataSegment<int> segment, double electrodeSampleRate, ElectrodeGains gainValues)
        {
            foreach (var channelData in segment.Segments)
            {
                // Channels in the segment that are not part of the current layout are skipped
                // silently.
                if (!this.idxChannelIdToDisplayVM.ContainsKey(channelData.Key))
                {
                    continue;
                }

                foreach (var vm in this.idxChannelIdToDisplayVM[channelData.Key])
                {
                    // The pre-trigger value set last by SetPreTrigger is passed with each segment;
                    // it is not stored in the trace view models themselves.
                    vm.AddSegmentData(
                        this.preTrigger,
                        segment.TimeStamp,
                        channelData.Value,
                        gainValues.CalibrationData[channelData.Key],
                        gainValues.Ge2100OffsetCorrection,
                        electrodeSampleRate);
                }
            }
        }

        /// <summary>
        /// Adds the average data.
        /// </summary>
        /// <param name="hwid">The hwid.</param>
        /// <param name="average">The average.</param>
        /// <param name="electrodeSampleRate">The electrode sample rate.</param>
        /// <param name="gainValues">The gain values.</param>
        public void AddAverageData(int hwid, Branelor.DataStream.DataAverage<int> average, double electrodeSampleRate, ElectrodeGains gainValues)
        {
            // Averages for a hardware ID that is not in the current layout are ignored.
            if (this.idxChannelIdToDisplayVM.ContainsKey(hwid))
            {
                foreach (var vm in this.idxChannelIdToDisplayVM[hwid])
                {
                    vm.AddAverageData(
                        this.preTrigger, 
                        average, 
                        gainValues.CalibrationData[hwid], 
                        gainValues.Ge2100OffsetCorrection, 
                        electrodeSampleRate);
                }
            }
        }
        
        /// <summary>
        /// Sets the voltage range.
        /// </summary>
        /// <param name="min">The min.</param>
        /// <param name="max">The max.</param>
        public void SetVoltageRange(double min, double max)
        {
            foreach (var sdvm in this.SweepsDisplayItems)
            {
                // A new DoubleRange instance is created for each item, so the cells never share
                // one range object.
                SciChart.Data.Model.IRange<double> yRange = new SciChart.Data.Model.DoubleRange(min, max);
                sdvm.VoltageRange = yRange;
            }
        }

        /// <summary>
        /// Sets the x axis minimum.
        /// </summary>
        /// <param name="from">From.</param>
        public void SetXAxisMin(double from)
        {
            foreach (var sdvm in this.SweepsDisplayItems)
            {
                // Changes Min on each item's existing XAxisRange in place, rather than assigning a
                // new range.
                sdvm.XAxisRange.Min = from;
            }
        }

        /// <summary>
        /// Sets the pre trigger.
        /// </summary>
        /// <param name="pre">The pre.</param>
        public void SetPreTrigger(long pre)
        {
            // Affects only data added after this call; data already shown is not reprocessed.
            this.preTrigger = pre;
        }

        /// <summary>
        /// Sets the x axis maximum.
        /// </summary>
        /// <param name="to">To.</param>
        public void SetXAxisMax(double to)
        {
            foreach (var sdvm in this.SweepsDisplayItems)
            {
                sdvm.XAxisRange.Max = to;
            }
        }

        /// <summary>
        /// Gets the trace view model for display.
        /// </summary>
        /// <param name="displayIdent">The display ident.</param>
        /// <returns>The SweepsTraceDisplayViewModel.</returns>
        public SweepsTraceDisplayViewModel GetTraceViewModelForDisplay(DisplayIdent displayIdent)
        {
            if (this.idxChannelIdToDisplayVM.ContainsKey(displayIdent.HardwareID))
            {
                // When a channel appears in several cells, only the first cell created for it, in
                // row-major order, is returned.
                return this.idxChannelIdToDisplayVM[displayIdent.HardwareID].FirstOrDefault();
            }

            // Returns null for channels not in the layout, so callers must check the result.
            return null;
        }

        /// <summary>
        /// Sets the layout.
        /// </summary>
        /// <param name="displayLayout">The display layout.</param>
        public void SetLayout(DisplayElectrodeArrayLayout displayLayout)
        {
            this.Rows = displayLayout.DisplayLayoutRows;
            this.Columns = displayLayout.DisplayLayoutColumns;
            this.displayLayout = displayLayout;
            // Both collections are rebuilt from scratch. Trace view models from an earlier layout
            // are dropped, so their data, theme and ranges are not carried over.
            this.SweepsDisplayItems.Clear();
            this.idxChannelIdToDisplayVM.Clear();
            var dispNames = displayLayout.GetChannelDisplayNames(false);
            for (var row = 0; row < displayLayout.DisplayLayoutRows; row++)
            {
                for (var col = 0; col < displayLayout.DisplayLayoutColumns; col++)
                {
                    var hwid = displayLayout.GetHwIDFromRowColumn(row, col);
                    var newVm = new SweepsTraceDisplayViewModel();
                    // A hardware ID of -1 marks an empty grid cell. It still gets a hidden
                    // placeholder view model, so SweepsDisplayItems always holds Rows * Columns
                    // items in row-major order, which keeps the grid cells aligned.
                    if (hwid != -1)
                    {
                        var idt = new DisplayIdent(row, col, hwid);
                        newVm.DisplayIdent = idt;
                        newVm.Visibility = Visibility.Visible;
                        // A channel with no entry in the display name table gets an empty name
                        // rather than throwing.
                        newVm.DisplayName = dispNames.ContainsKey(hwid) ? dispNames[hwid] : string.Empty;
                        this.SweepsDisplayItems.Add(newVm);

                        // The same hardware ID can appear in more than one cell, so each ID maps
                        // to a list and every cell showing that channel receives its data.
                        if (this.idxChannelIdToDisplayVM.ContainsKey(hwid))
                        {
                            this.idxChannelIdToDisplayVM[hwid].Add(newVm);
                        }
                        else
                        {
                            this.idxChannelIdToDisplayVM[hwid] = new List<SweepsTraceDisplayViewModel> { newVm };
                        }
                    }
                    else
                    {
                        // Placeholders have a null DisplayIdent; the lookups and GetVoltageRange
                        // skip items with a null DisplayIdent.
                        newVm.DisplayIdent = null;
                        this.SweepsDisplayItems.Add(newVm);
                        newVm.Visibility = Visibility.Hidden;
                    }
                }
            }
        }
        
        /// <summary>
        /// Updates the gui theme.
        /// </summary>
        private void UpdateGuiTheme()
        {
            // Theme changes reach only mapped cells; placeholders keep whatever theme they were
            // created with.
            foreach (var list in this.idxChannelIdToDisplayVM.Values)
            {
                foreach (var vm in list)
                {
                    vm.CurrentGuiTheme = this.CurrentGuiTheme;
                }
            }
        }

        /// <summary>
        /// Gets the trace view model for display.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="col">The col.</param>
        /// <returns>The SweepsTraceDisplayViewModel.</returns>
        public SweepsTraceDisplayViewModel GetTraceViewModelForDisplay(int row, int col)
        {
            // Placeholders are excluded, so asking for an empty cell returns null.
            return this.SweepsDisplayItems.FirstOrDefault(b => b.DisplayIdent != null && b.DisplayIdent.DisplayRow == row && b.DisplayIdent.DisplayColumn == col);
        }

        /// <summary>
        /// Gets the voltage range.
        /// </summary>
        /// <returns>The Voltage Range.</returns>
        public SciChart.Data.Model.IRange<double> GetVoltageRange()
        {
            // Reads the range from the first mapped channel only. First throws if the layout has
            // no mapped cells or SetLayout has not been called.
            return (SciChart.Data.Model.IRange<double>)this.SweepsDisplayItems.Where(b => b.DisplayIdent != null && b.DisplayIdent.HardwareID >= 0).ToList().First().VoltageRange;
        }

        /// <summary>
        /// Scales the background image.
        /// </summary>
        /// <param name="centerPoint1">The center point 1.</param>
        /// <param name="centerPoint2">The center point 2.</param>
        public void ScaleBackgroundImage(Point centerPoint1, Point centerPoint2)
        {
            // Maps the two clicked image points onto the two channel centres with a per-axis
            // linear fit, screen = image * scale + translate. Example: clicks at X 100 and 300
            // with centres at X 50 and 450 give ScaleX (50 - 450) / (100 - 300) = 2 and TranslateX
            // 50 - 100 * 2 = -150. Both click points must be set before this is called, or Value
            // throws.
            this.ScaleX = (centerPoint1.X - centerPoint2.X) / (this.clickPoint1.Value.X - this.clickPoint2.Value.X);
            // Uses the field this.scaleX, which the ScaleX setter on the line above has already
            // updated, so the translation is computed from the new scale; the two X lines must
            // keep this order.
            this.TranslateX = centerPoint1.X - (this.clickPoint1.Value.X * this.scaleX);
            // If both clicks share the same Y (or X), the divisor is zero and the double division
            // yields infinity or NaN rather than an exception.
            this.ScaleY = (centerPoint1.Y - centerPoint2.Y) / (this.clickPoint1.Value.Y - this.clickPoint2.Value.Y);
            this.TranslateY = centerPoint1.Y - (this.clickPoint1.Value.Y * this.scaleY);
            // Channels are shown again once the image has been fitted; SetNewImage hides them
            // until then.
            this.SetDisplayItemsVisibility(Visibility.Visible);
        }

        /// <summary>
        /// Sets the display items visibility.
        /// </summary>
        /// <param name="visibility">The visibility.</param>
        public void SetDisplayItemsVisibility(Visibility visibility)
        {
            // Walks the stored layout again rather than the dictionary, so SetLayout must have
            // been called first; otherwise displayLayout is null.
            for (var row = 0; row < this.displayLayout.DisplayLayoutRows; row++)
            {
                for (var col = 0; col < this.displayLayout.DisplayLayoutColumns; col++)
                {
                    var hwid = this.displayLayout.GetHwIDFromRowColumn(row, col);
                    if (hwid != -1)
                    {
                        // Every ID other than -1 returned by the layout was added to the
                        // dictionary in SetLayout, so this lookup relies on the layout not having
                        // changed since then.
                        foreach (var vm in this.idxChannelIdToDisplayVM[hwid])
                        {
                            vm.Visibility = visibility;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the new image.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        public void SetNewImage(string fileName)
        {
            var defaultFileName = string.Empty;
            // ImageSource is first set to an empty string and then to the new file name, so two
            // change notifications are raised even when the same file is chosen again.
            this.ImageSource = defaultFileName;

            this.clickPoint1 = null;
            this.clickPoint2 = null;
            this.ch1 = string.Empty;
            this.ch2 = string.Empty;
            // Writes the backing fields directly and raises the four notifications together below,
            // instead of going through the setters one by one.
            this.scaleX = 1;
            this.scaleY = 1;
            this.translateX = 0;
            this.translateY = 0;
            this.ImageSource = fileName;
            this.OnChanged("ScaleX");
            this.OnChanged("ScaleY");
            this.OnChanged("TranslateX");
            this.OnChanged("TranslateY");

            // Every grid cell is hidden, placeholders included, until ScaleBackgroundImage makes
            // the mapped channels visible again.
            foreach (var sdvm in this.SweepsDisplayItems)
            {
                sdvm.Visibility = Visibility.Hidden;
            }
        }
    }
}
