using System;
using System.Linq;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;
using System.Windows;
using WpfTools.MVVM;
using AlvaLio.Common;
using AlvaLio.WpfHelper.ChartCustomization;
using SciChart.Charting.Model;
using YAXLib;

namespace AlvaLio
{
    /// <summary>
    /// Abstract base class for view models of analyzer overview and zoom displays.
    /// </summary>
    abstract public class AnalyzerOverviewZoomDisplayViewModel : ViewModelBase
    {
        #region Private Fields

        #region references

        /// <summary>
        /// The formatter that ia responsible for rendering the time axis labels for the zoom chart.
        /// </summary>
        private TimeAxisLabelFormatter zoomTimeAxisLabelFormatter;

        /// <summary>
        /// The formatter that ia responsible for rendering the voltage axis labels for the zoom chart.
        /// </summary>
        private VoltageAxisLabelFormatter voltageAxisLabelFormatter;
        #endregion

        #region values

        /// <summary>
        /// Actual setting of the resolution of the zoom chart along the voltage axis.
        /// </summary>
        protected VoltageResolutionInterval voltageResolution;

        /// <summary>
        /// The <see cref="DoubleRange"/> of the visible range of voltage in zoom view.
        /// Backing field for <see cref="VoltageRange"/>.
        /// </summary>
        DoubleRange voltageRange;

        /// <summary>
        /// Path of the directory, where the exported data are saved.
        /// </summary>
        protected string exportDataDirectory;

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Null unless a caller assigns it; only derived classes can read it back, so they decide
        /// what a null default means.
        /// </summary>
        public string DefaultExportDataDirectory { protected get; set; } = null;

        #region Accessing ChartCustomization

        /// <summary>
        /// Gets the formatter that forms the time axis labels for the zoom chart.
        /// </summary>
        public ILabelProvider ZoomTimeAxisLabelFormatter { get { return zoomTimeAxisLabelFormatter; } }

        /// <summary>
        /// Gets the formatter that forms the voltage axis labels for the zoom chart.
        /// </summary>
        public ILabelProvider VoltageAxisLabelFormatter { get { return voltageAxisLabelFormatter; } }

        #endregion

        #region Accessing resolutions

        /// <summary>
        /// Gets the description of the zoom chart's voltage axis.
        /// </summary>
        public string ZoomVoltageAxisDescription
        {
            // Reads the unit from the current resolution step, so the label changes whenever the
            // step changes; raising ZoomVoltageAxisDescription makes the axis title refresh.
            get { return String.Format("Voltage ({0})", voltageResolution.ActualUnit); }
        }

        /// <summary>
        /// Gets the description of the actual voltage resolution of the zoom chart.
        /// </summary>
        public string VoltageResolution
        {
            get { return voltageResolution.ActualDescription; }
        }

        /// <summary>
        /// Getter function for the actual <see cref="VoltageResolutionInterval"/>.
        /// </summary>
        public VoltageResolutionInterval ActualVoltageResolutionInterval { get { return voltageResolution; } }

        #endregion

        #region Actions

        /// <summary>
        /// Increases the voltage resolution in the zoom view if there is a following value.
        /// </summary>
        public void IncreaseVoltageResolution()
        {
            // At the top step nothing happens and no notification is raised, so repeated calls at
            // the top step are harmless.
            if (voltageResolution.HasSuccessor)
            {
                // Steps the resolution object through its overloaded ++ operator; after this the
                // value, description and unit all belong to the next step.
                voltageResolution++;
                OnChanged("VoltageResolution");
                // The visible range is symmetric around zero, so a step of 100 µV gives a range of
                // -100 to 100.
                SetVoltageRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);
                // Called after SetVoltageRange so the range and axis title notifications carry the
                // new step.
                ZoomVoltageChanged();
            }
        }

        /// <summary>
        /// Decreases the voltage resolution in the zoom view if there is a preceding value.
        /// </summary>
        public void DecreaseVoltageResolution()
        {
            // At the bottom step nothing happens and no notification is raised.
            if (voltageResolution.HasPredecessor)
            {
                voltageResolution--;
                OnChanged("VoltageResolution");
                // Symmetric range around zero, the same as when increasing.
                SetVoltageRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);
                ZoomVoltageChanged();
            }
        }

        /// <summary>
        /// Sets the voltage axis to the <see cref="VoltageResolutionInterval"/> next appropriate to a given value
        /// and sets up the visible range according to the changes.
        /// </summary>
        /// <param name="newVoltageResolutionInterval">The <see cref="VoltageResolutionInterval"/> the actual resolution will be set to.</param>
        protected void SetVoltageResolutionTo(VoltageResolutionInterval newVoltageResolutionInterval)
        {
            // Compares microvolt values rather than references, so passing another interval with
            // the same value changes nothing and raises no notifications.
            if (voltageResolution.ActualValueInMicroVolt != newVoltageResolutionInterval.ActualValueInMicroVolt)
            {
                // Snaps the existing resolution object to the nearest available step instead of
                // replacing it, so anything still holding this object keeps tracking it.
                voltageResolution.SetToNearestResolutionIntervalOf(newVoltageResolutionInterval);
                OnChanged("VoltageResolution");
                SetVoltageRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);
                ZoomVoltageChanged();
            }
        }

        #endregion

        /// <summary>
        /// Sets the <see cref="VoltageRange"/> to a new value.
        /// </summary>
        abstract protected void SetVoltageRange(int min, int max);

        /// <summary>
        /// Enforces the UI to update the description text of the zoom voltage axis
        /// and to update the actual visible range of the zoom chart.
        /// </summary>
        protected void ZoomVoltageChanged()
        {
            // VoltageRange is raised here as well as in its setter, so the chart refreshes even
            // when a SetVoltageRange override changes only the field.
            OnChanged("VoltageRange");
            OnChanged("ZoomVoltageAxisDescription");
        }

        /// <summary>
        /// <see cref="DoubleRange"/> instance, which contains the visible range of voltage in zoom view.
        /// </summary>
        public DoubleRange VoltageRange
        {
            get { return voltageRange; }
            protected set
            {
                // The assignment always raises a notification, even when the range is unchanged.
                voltageRange = value;
                OnChanged("VoltageRange");
            }
        }

        /// <summary>
        /// <see cref="ViewModelBase.OnChanged"/> notifications cannot be sent from another thread, however it might
        /// be needed in some special cases when the setter of this property is used.
        /// </summary>
        public bool IsAnalysisRunning { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor of the class.
        /// </summary>
        protected AnalyzerOverviewZoomDisplayViewModel()
        {
            // With no settings given, the defaults come from ExplorerDataDisplaySettings.
            AnalyzerOverviewZoomDisplaySettings defaultDisplaySettings = new AlvaLio.ExplorerDisplay.ExplorerDataDisplaySettings();
            SetDefaultValues(defaultDisplaySettings);
        }

        /// <summary>
        /// Constructor of the class.
        /// </summary>
        protected AnalyzerOverviewZoomDisplayViewModel(AnalyzerOverviewZoomDisplaySettings displaySettings)
        {
            SetDefaultValues(displaySettings);
        }

        /// <summary>
        /// Fills in missing settings first, so the resolution read below is never null.
        /// </summary>
        private void SetDefaultValues(AnalyzerOverviewZoomDisplaySettings displaySettings)
        {
            displaySettings.SetDefaultValuesIfNull();
            //Charting
            zoomTimeAxisLabelFormatter = new TimeAxisLabelFormatter();

            //Resolution
            voltageResolution = displaySettings.VoltageResolutionInterval;

            //Charting
            voltageAxisLabelFormatter = new VoltageAxisLabelFormatter(voltageResolution);

            // The starting range matches the resolution in the settings, symmetric around zero.
            this.VoltageRange = new DoubleRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);
        }

        #endregion

    }
}
