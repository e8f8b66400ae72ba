/*
 * Code-behind for a spike-sorting view that connects chart surfaces and the spin, tab and reset
 * controls to the view model, and lets the user draw elliptical cluster thresholds on a canvas
 * laid over the cluster-zoom chart. A left drag draws a colored preview line; on release that line
 * becomes the long axis of an ellipse for the first unselected unit, drawn as an outline followed
 * by a small handle tagged with its EllipseInfo, and the two are kept next to each other in
 * Canvas.Children. Each redraw flattens the ellipse into a polygon, writes it as data into the
 * unit's overview series and gathers the scatter points inside it into a spike selection for the
 * view model. Dragging a handle with the right button resizes the ellipse across its line, a plain
 * right click removes it, and canvas resizes rescale shapes that are stored in the canvas size
 * captured when they were made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Branelor.NeuroTools;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;

namespace AlvaLio.SpikeSorterDisplay
{
    public partial class SpikeSorterDisplay
    {
        #region Fields and Properties

        /// <summary>
        /// The threshold whose handle is being dragged with the right button; while non-null, mouse
        /// moves resize instead of drawing a line.
        /// </summary>
        private EllipseInfo ellipseInfo;
        /// <summary>
        /// Set once a drag has changed the height, so the right-button release ends the resize
        /// instead of deleting the threshold.
        /// </summary>
        private bool ellipseResized;
        /// <summary>
        /// Written by OnHitTestResult during VisualTreeHelper.HitTest; holds the first intersecting
        /// hit, or null.
        /// </summary>
        private HitTestResult hitTestResult;
        /// <summary>
        /// True from the left press that starts a line until MouseUp handles the release.
        /// </summary>
        private bool press;
        /// <summary>
        /// Preview line, rebuilt on every move; after release it stays referenced by EllipseInfo as
        /// the ellipse's long axis.
        /// </summary>
        private Line line;
        /// <summary>
        /// Canvas position of the press, the fixed first end of the line.
        /// </summary>
        private Point start;

        /// <summary>
        /// Reused buffer of spikes inside the latest threshold; ChangeGeometryData clears and
        /// refills it before handing it to the view model.
        /// </summary>
        private readonly List<ClusterData> parameterPointSelection = new();

        #endregion

        #region Constructors and Destructors

        public SpikeSorterDisplay()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each spin step changes the voltage resolution by one step; any direction other than
        /// Increase counts as a decrease.
        /// </summary>
        private void Increment_SpinChanged(object _, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            var viewModel = DataContext as SpikeSorterDisplayViewModel;
            if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
            {
                viewModel.IncreaseVoltageResolution();
            }
            else
            {
                viewModel.DecreaseVoltageResolution();
            }
        }

        /// <summary>
        /// Hands the surface raising the event to the zoom view model as its plot surface; the
        /// Y-axis variant does the same from a property-change event. Senders that are not a
        /// SciChartSurface bound to a SpikeSorterDisplayViewModel are ignored.
        /// </summary>
        private void SpikeSorterZoomXAxis_EventHandler(object sender, System.EventArgs e)
        {
            if (sender is not SciChartSurface surface)
                return;
            if (surface.DataContext is not SpikeSorterDisplayViewModel viewModel)
                return;
            viewModel.SpikeSorterZoomDisplayViewModel.PlotSurface = surface;
        }

        private void SpikeSorterZoomYAxis_EventHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is not SciChartSurface surface)
                return;
            if (surface.DataContext is not SpikeSorterDisplayViewModel viewModel)
                return;
            viewModel.SpikeSorterZoomDisplayViewModel.PlotSurface = surface;
        }

        /// <summary>
        /// Same as the zoom handlers, but for the cluster-zoom view model, whose series and units
        /// the threshold code below works with.
        /// </summary>
        private void SpikeSorterClusterZoomXAxis_EventHandler(object sender, System.EventArgs e)
        {
            if (sender is not SciChartSurface surface)
                return;
            if (surface.DataContext is not SpikeSorterDisplayViewModel viewModel)
                return;
            viewModel.SpikeSorterClusterZoomDisplayViewModel.PlotSurface = surface;
        }

        private void SpikeSorterClusterZoomYAxis_EventHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is not SciChartSurface surface)
                return;
            if (surface.DataContext is not SpikeSorterDisplayViewModel viewModel)
                return;
            viewModel.SpikeSorterClusterZoomDisplayViewModel.PlotSurface = surface;
        }

        private void TabControl_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire while the XAML is still loading, before the named Grid is
            // assigned.
            if (this.Grid == null)
                return;
            // Tab index 1 shows both rows at equal height; any other tab collapses the first row
            // to zero pixels so the second fills the grid.
            if (this.TabControl.SelectedIndex == 1)
            {
                this.Grid.RowDefinitions[0].Height = new GridLength(1.0, GridUnitType.Star);
                this.Grid.RowDefinitions[1].Height = new GridLength(1.0, GridUnitType.Star);
            }
            else
            {
                this.Grid.RowDefinitions[0].Height = new GridLength(0.0, GridUnitType.Pixel);
                this.Grid.RowDefinitions[1].Height = new GridLength(1.0, GridUnitType.Star);
            }
        }

        private void ClusterZoom_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A mouse down while a handle is held ends that resize instead of starting a new line;
            // the right press that grabbed the handle (its MouseRightButtonDown runs first) keeps it.
            if (ellipseInfo != null)
            {
                if (e.ChangedButton != MouseButton.Right)
                    ellipseInfo = null;
                return;
            }

            // Each threshold takes two canvas children and each unit two series, so drawing stops
            // once children reach the series count minus 2; with 3 units (6 series), a third
            // threshold is refused once 2 thresholds (4 children) exist.
            var viewModel = this.SpikeSorterDisplayControl.SpikeSorterClusterZoomSciChartSurface.DataContext as SpikeSorterDisplayViewModel;
            if (this.Canvas.Children.Count >= viewModel.SpikeSorterClusterZoomDisplayViewModel
                    .RenderableSeriesViewModels.Count - 2)
                return;
            // A press while a line is already being drawn is ignored.
            if (this.press)
                return;

            this.start = e.GetPosition(this.Canvas);
            this.press = true;
        }

        private void ClusterZoom_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (ellipseInfo != null)
            {
                // Once the right button is no longer down, the next move ends the resize.
                if (e.RightButton != MouseButtonState.Pressed)
                {
                    ellipseInfo = null;
                    return;
                }

                // The pointer is mapped back into the canvas size recorded at creation, the space
                // in which Line and Height are kept; on a canvas grown from 400 to 800 wide, a
                // pointer at x 600 becomes 300.
                Point p = e.GetPosition(this.Canvas);
                p.X *= ellipseInfo.OriginalCanvasWidth / Canvas.Width;
                p.Y *= ellipseInfo.OriginalCanvasHeight / Canvas.Height;

                // r and alpha are the pointer's distance and direction from the line's midpoint.
                double r = Math.Sqrt(Math.Pow(p.X - (ellipseInfo.Line.X1
                                                     + ellipseInfo.Line.X2)
                                             / 2, 2.0) + Math.Pow(p.Y
                    - (ellipseInfo.Line.Y1 + ellipseInfo.Line.Y2) / 2, 2.0));
                double alpha = Math.Atan2(p.Y - (ellipseInfo.Line.Y1 + ellipseInfo.Line.Y2)
                                              / 2,
                    p.X - (ellipseInfo.Line.X1 + ellipseInfo.Line.X2) / 2);
                var lineAlpha = Math.Atan2(ellipseInfo.Line.Y2 - ellipseInfo.Line.Y1,
                    ellipseInfo.Line.X2 - ellipseInfo.Line.X1);
                // Projects the pointer offset onto the perpendicular at lineAlpha - 90°, the side
                // where DrawThreshold puts the handle, and doubles it. For a line (0,0)-(100,0)
                // and pointer (50,-20): r = 20, alpha = -π/2, lineAlpha = 0, cos 0 = 1, so the
                // result is 40; a pointer at (50,20) gives -40.
                double widthNew = 2 * r
                                    * Math.Cos(alpha - (lineAlpha - Math.PI / 2));

                // Zero, negative or NaN results, with the pointer on or past the line, leave the
                // ellipse unchanged.
                if (!(widthNew > 0f))
                {
                    return;
                }

                // Only the axis across the line changes; Width, the line length, stays fixed.
                // DrawThreshold then replaces the old pair and recomputes the selection on every
                // move.
                ellipseInfo.SetHeight(widthNew);
                DrawThreshold(ellipseInfo);
                ellipseResized = true;
            }
            else if (this.press)
            {
                // The unit found here only colors the preview; MouseUp asks again for the unit it
                // assigns.
                var viewModel = this.SpikeSorterDisplayControl.SpikeSorterClusterZoomSciChartSurface.DataContext as SpikeSorterDisplayViewModel;
                viewModel.SpikeSorterClusterZoomDisplayViewModel.GetFirstUnselectedUnitIndex(out int channel);

                // Only one preview line exists at a time: the previous one is removed before a new
                // one from start to the pointer is added.
                if (this.Canvas.Children.Contains(line))
                {
                    this.Canvas.Children.Remove(line);
                }
                this.line = new Line()
                {
                    X1 = this.start.X,
                    Y1 = this.start.Y,
                    X2 = e.GetPosition(this.Canvas).X,
                    Y2 = e.GetPosition(this.Canvas).Y,
                    Stroke = new SolidColorBrush(
                        SpikeSorterTraceDisplayViewModel.GetUnitColor(channel))
                };
                // The release that ends the drag is handled through this line's MouseUp event,
                // which runs MouseUp below.
                line.MouseUp += this.MouseUp;
                this.Canvas.Children.Add(line);
            }
        }

        private void MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releases arriving when no line is being drawn are ignored.
            if (!this.press)
                return;
            this.press = false;
            this.Canvas.Children.Remove(line);
            // Width is the line length and the initial height half of it; a line from (10,10) to
            // (70,90) is 100 long and gives a 100 × 50 ellipse.
            double width = Math.Sqrt(Math.Pow(this.line.X2 - this.line.X1, 2.0) + Math.Pow(this.line.Y2
                                                                                           - this.line.Y1, 2.0));
            double height = width / 2.0;
            var viewModel = this.SpikeSorterDisplayControl.SpikeSorterClusterZoomSciChartSurface.DataContext as SpikeSorterDisplayViewModel;
            viewModel.SpikeSorterClusterZoomDisplayViewModel.GetFirstUnselectedUnitIndex(out int channel);
            // Marks the unit as taken by this threshold; ClusterZoom_OnMouseRightButtonUp removes
            // it again when the threshold is deleted.
            viewModel.SpikeSorterClusterZoomDisplayViewModel.SelectedUnits.Add(channel);
            // The present canvas size becomes the reference; all later drawing scales by current
            // size over this one.
            var info = new EllipseInfo(width, height, this.line, channel,
                this.Canvas.Width, this.Canvas.ActualHeight);
            this.DrawThreshold(info);
        }

        /// <summary>
        /// Finds the handle whose Tag is info, takes the outline just before it, and rebuilds the
        /// unit's outline series and the spike selection from it; it returns after the first match
        /// and does nothing if no handle carries info.
        /// </summary>
        private void ChangeGeometryData(EllipseInfo info)
        {
            for (int i = 0; i < this.Canvas.Children.Count; i++)
            {
                if (!(this.Canvas.Children[i] is System.Windows.Shapes.Ellipse circle))
                    continue;

                var ellipseInfo = circle.Tag;
                if (ellipseInfo == null)
                    continue;
                // EllipseInfo does not override Equals, so this is a reference match.
                if (!circle.Tag.Equals(info))
                    continue;
                // The outline is added right before its handle, so i - 1 is the outline.
                circle = this.Canvas.Children[i - 1] as System.Windows.Shapes.Ellipse;
                // The polygon is in current canvas pixels; it is converted to data values for the
                // outline series and used as-is for point tests.
                List<Point> pointCollection = this.CalcGeometry(info, circle);
                CalcXandY(pointCollection, out double[] indicesX, out double[] indicesY);
                this.ChangeData(info.Unit, indicesX, indicesY);
                this.parameterPointSelection.Clear();
                var viewModel = this.SpikeSorterDisplayControl.SpikeSorterClusterZoomSciChartSurface.DataContext as SpikeSorterDisplayViewModel;
                // Series come in pairs per unit; the even one of each pair is read as scatter
                // points whose metadata carries the spike.
                for (int index = 0; index < viewModel.SpikeSorterClusterZoomDisplayViewModel.RenderableSeriesViewModels.Count / 2; ++index)
                {
                    var renderableSeries = this.SpikeSorterClusterZoomSciChartSurface.RenderableSeries[index * 2];
                    var xData = ((XyDataSeries<double, double>)renderableSeries.DataSeries).XValues.ToArray();
                    var yData = ((XyDataSeries<double, double>)renderableSeries.DataSeries).YValues.ToArray();
                    // Data values are mapped to pixels with the current axes so they can be
                    // compared with the pixel polygon.
                    Transform(xData, yData, out double[] transformedX, out double[] transformedY);
                    var metaData = renderableSeries.DataSeries.Metadata.ToArray();
                    for (var i1 = 0; i1 < transformedX.Length; i1++)
                    {
                        if (PtInListPolygon(new Point(transformedX[i1],
                            transformedY[i1]), pointCollection))
                        {
                            // Each spike inside is copied into a new Spike before being added,
                            // with 0 as the third ClusterData value.
                            Spike spike = new Spike();
                            spike.Copy(((SpikeMetadata)metaData[i1]).Spike);
                            this.parameterPointSelection.Add(new ClusterData(xData[i1],
                                yData[i1], 0, spike));
                        }
                    }
                }

                // The selection holds points of every unit inside the polygon, not only those of
                // info.Unit.
                viewModel.SetParameterPointSelection(info.Unit, this.parameterPointSelection);
                return;
            }
        }

        /// <summary>
        /// Converts data arrays to pixel coordinates with the zoom surface axes' current
        /// calculators; the outputs have the input lengths.
        /// </summary>
        private void Transform(double[] x, double[] y, out double[] transformedX,
            out double[] transformedY)
        {
            ICoordinateCalculator<double> tempX =
                this.SpikeSorterClusterZoomSciChartSurfaceXAxis.GetCurrentCoordinateCalculator();
            ICoordinateCalculator<double> tempY =
                this.SpikeSorterClusterZoomSciChartSurfaceYAxis.GetCurrentCoordinateCalculator();
            transformedX = new double[x.Length];
            tempX.GetCoordinates(x, transformedX, x.Length, 0.0);
            transformedY = new double[y.Length];
            tempY.GetCoordinates(y, transformedY, y.Length, 0.0);
        }

        /// <summary>
        /// Replaces the points of series index * 2 + 1 in the overview trace view model for the
        /// zoom display's DisplayIdent; unit 2 writes series 5.
        /// </summary>
        private void ChangeData(int index, double[] x, double[] y)
        {
            var viewModel = this.SpikeSorterDisplayControl.SpikeSorterClusterZoomSciChartSurface.DataContext as SpikeSorterDisplayViewModel;
            var spikeSorterScatterDisplayViewModel =
                viewModel.SpikeSorterClusterOverviewDisplayViewModel
                    .GetTraceViewModelForDisplay(viewModel.SpikeSorterClusterZoomDisplayViewModel
                        .DisplayIdent);
            ((XyDataSeries<double, double>)spikeSorterScatterDisplayViewModel
                .RenderableSeriesViewModels[index * 2 + 1].DataSeries).Clear(false);
            ((XyDataSeries<double, double>)spikeSorterScatterDisplayViewModel
                    .RenderableSeriesViewModels[index * 2 + 1].DataSeries)
                .Append(x, y);
        }

        /// <summary>
        /// Converts polygon pixel points back to axis data values, X and Y separately, with the
        /// zoom surface's current calculators; an empty list gives two empty arrays.
        /// </summary>
        private void CalcXandY(List<Point> g, out double[] x, out double[] y)
        {
            ICoordinateCalculator<double> calculator1 = this.SpikeSorterClusterZoomSciChartSurfaceXAxis.GetCurrentCoordinateCalculator();
            ICoordinateCalculator<double> calculator2 = this.SpikeSorterClusterZoomSciChartSurfaceYAxis.GetCurrentCoordinateCalculator();
            double[] destPoints = new double[g.Count];
            x = new double[g.Count];
            for (var i = 0; i < g.Count; i++)
            {
                destPoints[i] = calculator1.GetDataValue(g[i].X);
                x = destPoints;
            }

            destPoints = new double[g.Count];
            y = new double[g.Count];
            for (var i = 0; i < g.Count; i++)
            {
                destPoints[i] = calculator2.GetDataValue(g[i].Y);
                y = destPoints;
            }
        }

        /// <summary>
        /// Builds the ellipse's outline as a polygon in current canvas pixels, applying rotation,
        /// translation and scaling in the same order as DrawThreshold's render transform so the
        /// polygon matches the drawn shape.
        /// </summary>
        private List<Point> CalcGeometry(EllipseInfo info, System.Windows.Shapes.Ellipse e)
        {
            var rotateTransform = new RotateTransform(
                Math.Atan2(info.Line.Y2 - info.Line.Y1, info.Line.X2
                                                        - info.Line.X1) / Math.PI * 180, e.Width / 2.0, e.Height / 2.0);
            var translateTransform = new TranslateTransform((info.Line.X1 + info.Line.X2
                                                                          - e.Width) / 2.0, (info.Line.Y1 + info.Line.Y2
                                                                                             - e.Height) / 2.0);
            // Measuring and arranging lays the ellipse out so RenderedGeometry reflects its Width
            // and Height.
            e.Measure(Canvas.RenderSize);
            e.Arrange(new Rect(Canvas.RenderSize));
            // Flattening with a 0.01 absolute tolerance turns the curved outline into polyline
            // segments whose points can be tested.
            var combinedVisual = e.RenderedGeometry.GetFlattenedPathGeometry(0.01, ToleranceType.Absolute);
            // A Union with Geometry.Empty under a transform yields a new geometry with that
            // transform applied to its points.
            combinedVisual = Geometry.Combine(Geometry.Empty, combinedVisual,
                GeometryCombineMode.Union, rotateTransform);
            combinedVisual = Geometry.Combine(Geometry.Empty, combinedVisual,
                GeometryCombineMode.Union, translateTransform);
            // Scales from the recorded canvas size to the current one.
            var scaleTransform = new ScaleTransform(Canvas.Width / info.OriginalCanvasWidth,
                Canvas.Height / info.OriginalCanvasHeight);
            combinedVisual = Geometry.Combine(Geometry.Empty, combinedVisual,
                GeometryCombineMode.Union, scaleTransform);
            List<Point> g = new List<Point>();
            foreach (PathFigure figure in combinedVisual.Figures)
            {
                foreach (var pathSegment in figure.Segments)
                {
                    PolyLineSegment polySegment = pathSegment as PolyLineSegment;
                    // Only PolyLineSegment points are collected.
                    if (!(polySegment is null))
                        g.AddRange(polySegment.Points);
                }
            }

            return g;
        }

        /// <summary>
        /// Draws a threshold's outline, removes any earlier outline and handle for the same info,
        /// appends the new handle and recomputes the selection.
        /// </summary>
        private void DrawThreshold(EllipseInfo info)
        {
            var element = new System.Windows.Shapes.Ellipse()
            {
                Width = info.Width,
                Height = info.Height,
                Stroke = info.Line.Stroke
            };

            // Rotation about the ellipse center to the line's angle, then a translation putting
            // the center on the line's midpoint, then scaling to the current canvas. A line
            // (0,0)-(100,0) with Width 100 and Height 50 gives angle 0 and translation (0,-25), so
            // the outline spans x 0..100, y -25..25 around (50,0).
            var transformGroup = new TransformGroup();
            var angle = Math.Atan2(info.Line.Y2 - info.Line.Y1, info.Line.X2 - info.Line.X1);
            var rotateTransform = new RotateTransform(
                angle / Math.PI * 180,
                info.Width / 2.0, info.Height / 2.0);
            transformGroup.Children.Add(rotateTransform);
            var translateTransform = new TranslateTransform((info.Line.X1 + info.Line.X2
                                                                          - info.Width) / 2.0, (info.Line.Y1 + info.Line.Y2
                                                                                                - info.Height) / 2.0);
            transformGroup.Children.Add(translateTransform);
            var scaleTransform = new ScaleTransform(this.Canvas.Width / info.OriginalCanvasWidth,
                this.Canvas.Height / info.OriginalCanvasHeight);
            transformGroup.Children.Add(scaleTransform);
            element.RenderTransform = transformGroup;
            this.Canvas.Children.Add(element);
            // Only the handle carries the EllipseInfo in its Tag; hit tests and the pairing loops
            // tell it from the outline by that.
            var handle = new System.Windows.Shapes.Ellipse()
            {
                Width = 4.0,
                Height = 4.0,
                Stroke = info.Line.Stroke,
                Tag = info
            };
            
            TransformGroup handleTransformGroup = new TransformGroup();
            // cos(π/2 - angle) and sin(π/2 - angle) equal sin and cos of angle, so the handle sits
            // Height/2 from the midpoint on the perpendicular, at the ellipse's edge; for the line
            // above it lands at (50,-25), the side the resize projection treats as positive.
            TranslateTransform handleTranslateTransform =
                new TranslateTransform((info.Line.X1 + info.Line.X2) / 2.0 + info.Height / 2.0
                                       * Math.Cos(Math.PI / 2.0 - angle),
                    (info.Line.Y1 + info.Line.Y2) / 2.0 - info.Height / 2.0
                    * Math.Sin(Math.PI / 2.0 - angle));
            handleTransformGroup.Children.Add(handleTranslateTransform);
            ScaleTransform handleScaleTransform =
                new ScaleTransform(this.Canvas.Width / info.OriginalCanvasWidth,
                    this.Canvas.Height / info.OriginalCanvasHeight);
            handleTransformGroup.Children.Add(handleScaleTransform);
            handle.RenderTransform = handleTransformGroup;
            // The old handle is at i and its outline at i - 1, so two removals at i - 1 take both;
            // the new outline, added above without a Tag, is not matched.
            for (int i = 0; i < this.Canvas.Children.Count; ++i)
            {
                if (!(this.Canvas.Children[i] is System.Windows.Shapes.Ellipse child))
                    continue;
                if (!(child.Tag is EllipseInfo tag) || tag != info)
                    continue;
                this.Canvas.Children.RemoveAt(i - 1);
                this.Canvas.Children.RemoveAt(i - 1);
            }

            // Added after the removal so the new outline and handle end up adjacent at the end of
            // the children.
            this.Canvas.Children.Add(handle);
            this.ChangeGeometryData(info);
        }

        /// <summary>
        /// Hit-tests a 1-pixel circle at the pointer; a hit on an ellipse with a Tag, a handle,
        /// makes that threshold the one being resized.
        /// </summary>
        private void ClusterZoom_OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.hitTestResult = null;
            this.ellipseResized = false;
            var point = e.GetPosition(this.Canvas);
            var geometryToTest = (Geometry) new EllipseGeometry(point, 1.0, 1.0);
            // Results are reported through OnHitTestResult into the hitTestResult field.
            VisualTreeHelper.HitTest(this.Canvas, null, OnHitTestResult,
                new GeometryHitTestParameters(geometryToTest));
            HitTestResult hitTestResult = this.hitTestResult;
            DependencyObject visualHit = hitTestResult?.VisualHit;
            Ellipse ellipse = visualHit as Ellipse;
            if (ellipse == null)
                return;
            if (ellipse.Tag == null)
                return;
            this.ellipseInfo = ellipse.Tag as EllipseInfo;
        }

        private void ClusterZoom_OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.hitTestResult = null;
            // Releasing the right button after dragging a handle ends that resize and keeps the
            // ellipse; a right click without a drag still removes the ellipse under the pointer.
            if (this.ellipseInfo != null && this.ellipseResized)
            {
                this.ellipseInfo = null;
                this.ellipseResized = false;
                return;
            }
            // Same 1-pixel hit test as on right press; a hit on either the outline or the handle
            // deletes that threshold.
            var point = e.GetPosition(this.Canvas);
            var geometryToTest = (Geometry) new EllipseGeometry(point, 1.0, 1.0);
            VisualTreeHelper.HitTest(this.Canvas, null, OnHitTestResult,
                new GeometryHitTestParameters(geometryToTest));
            HitTestResult hitTestResult = this.hitTestResult;
            DependencyObject visualHit = hitTestResult?.VisualHit;
            Ellipse threshold = visualHit as Ellipse;
            if (threshold == null)
                return;
            var viewModel = this.SpikeSorterDisplayControl.SpikeSorterClusterZoomSciChartSurface.DataContext as SpikeSorterDisplayViewModel;
            var thresholdIndex = this.Canvas.Children.IndexOf(threshold);
            // A hit on the handle steps back one, so thresholdIndex points at the outline and the
            // handle is the next child.
            if (threshold.Tag != null)
            {
                thresholdIndex--;
            }

            var unit = ((EllipseInfo)(this.Canvas.Children[(thresholdIndex + 1)] as Ellipse).Tag).Unit;
            // Frees the unit, empties its outline series in the overview and then removes both
            // children of the pair.
            viewModel.SpikeSorterClusterZoomDisplayViewModel.SelectedUnits.Remove(unit);
            var spikeSorterScatterViewModel = viewModel.SpikeSorterClusterOverviewDisplayViewModel.GetTraceViewModelForDisplay(viewModel.SpikeSorterClusterZoomDisplayViewModel.DisplayIdent);
            ((XyDataSeries<double, double>)spikeSorterScatterViewModel.RenderableSeriesViewModels[unit * 2 + 1].DataSeries).Clear(false);
            this.Canvas.Children.RemoveRange(thresholdIndex, 2);
        }

        /// <summary>
        /// Keeps the first result whose geometry intersects the test circle and stops; any other
        /// result clears the field and continues, so after HitTest the field is null unless an
        /// intersection was found.
        /// </summary>
        private HitTestResultBehavior OnHitTestResult(HitTestResult result)
        {
            if (((GeometryHitTestResult) result).IntersectionDetail == IntersectionDetail.Intersects)
            {
                this.hitTestResult = result;
                return HitTestResultBehavior.Stop;
            }

            this.hitTestResult = null;
            return HitTestResultBehavior.Continue;
        }

        /// <summary>
        /// Any mouse press on the overview display removes every shape on the canvas, a preview
        /// line included; SelectedUnits and outline series are not touched here.
        /// </summary>
        private void SpikeSorterClusterOverviewDisplay_OnPreviewMouseDown(object sender,
            MouseButtonEventArgs e)
        {
            this.Canvas.Children.Clear();
        }

        /// <summary>
        /// Re-applies each pair's render transforms with the new current-over-recorded scale, using
        /// the same math as DrawThreshold; polygons and spike selections are not recomputed. The
        /// action runs synchronously through Invoke.
        /// </summary>
        private void Canvas_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var operation = new Action(() =>
            {
                for (int i = 0; i < this.Canvas.Children.Count; i++)
                {
                    if (!(this.Canvas.Children[i] is Ellipse ellipse))
                        continue;
                    if (ellipse.Tag == null)
                        continue;

                    var info = (EllipseInfo)ellipse.Tag;
                    // The outline sits just before its handle.
                    var thresholdEllipse = (Ellipse)Canvas.Children[i - 1];

                    double angle = Math.Atan2(info.Line.Y2 - info.Line.Y1, info.Line.X2 - info.Line.X1);
                    var rotateTransform = new RotateTransform(
                        angle / Math.PI * 180,
                        info.Width / 2.0, info.Height / 2.0);
                    TransformGroup transformGroup = new TransformGroup();
                    transformGroup.Children.Add(rotateTransform);
                    TranslateTransform translateTransform = new TranslateTransform((info.Line.X1 + info.Line.X2 - info.Width) / 2.0,
                        (info.Line.Y1 + info.Line.Y2 - info.Height) / 2.0);
                    transformGroup.Children.Add(translateTransform);
                    ScaleTransform scaleTransform = new ScaleTransform(Canvas.Width / info.OriginalCanvasWidth,
                        Canvas.Height / info.OriginalCanvasHeight);
                    transformGroup.Children.Add(scaleTransform);
                    thresholdEllipse.RenderTransform = transformGroup;

                    TransformGroup handleTransformGroup = new TransformGroup();
                    TranslateTransform handleTranslateTransform = new TranslateTransform((info.Line.X1 + info.Line.X2) / 2.0 + info.Height / 2.0 * Math.Cos(Math.PI / 2.0 - angle), (info.Line.Y1 + info.Line.Y2) / 2.0 - info.Height / 2.0 * Math.Sin(Math.PI / 2.0 - angle));
                    handleTransformGroup.Children.Add(handleTranslateTransform);
                    ScaleTransform handleScaleTransform = new ScaleTransform(this.Canvas.Width / info.OriginalCanvasWidth, this.Canvas.Height / info.OriginalCanvasHeight);
                    handleTransformGroup.Children.Add(handleScaleTransform);
                    ellipse.RenderTransform = handleTransformGroup;
                }
            });
            operation.Invoke();
           
        }

        /// <summary>
        /// Even-odd ray casting: for each edge from the previous vertex to the current one that
        /// straddles the horizontal line through p, the crossing x is computed and the flag flips
        /// when p lies left of it. Strict comparisons make a vertex on that line count as not above
        /// it and keep the divisor nonzero. For the square (0,0),(10,0),(10,10),(0,10) and p (5,5),
        /// edges at x 0 and x 10 straddle, only 5 &lt; 10 flips, so the result is true; an empty
        /// list gives false.
        /// </summary>
        private bool PtInListPolygon(Point p, List<Point> ptList)
        {
            bool flag = false;
            int index = ptList.Count - 1;
            for (int index1 = 0; index1 < ptList.Count; index = index1++)
            {
                Point pt = ptList[index1];
                if (pt.Y > p.Y != ptList[index].Y > p.Y)
                {
                    if (p.X < (ptList[index].X - ptList[index1].X) * (p.Y - ptList[index1].Y) / (ptList[index].Y - ptList[index1].Y) + ptList[index1].X)
                        flag = !flag;
                }
            }

            return flag;
        }
        
        private void ResetZoom_Clicked(object _, RoutedEventArgs e)
        {
            // Without a SpikeSorterDisplayViewModel as DataContext the click does nothing.
            var viewModel = this.DataContext as SpikeSorterDisplayViewModel;
            viewModel?.ResetRange();
        }

        #endregion

        /// <summary>
        /// One threshold in the canvas size recorded at creation: Width is the axis along Line (its
        /// length) and Height the axis across it, changed through SetHeight during a handle drag.
        /// Line's endpoints fix the center and angle, its Stroke the color, and instances are
        /// compared by reference.
        /// </summary>
        private class EllipseInfo
        {
            public EllipseInfo(double width, double height, Line line, int unit,
                double originalCanvasWidth, double originalCanvasHeight)
            {
                Width = width;
                Height = height;
                Line = line;
                Unit = unit;
                OriginalCanvasWidth = originalCanvasWidth;
                OriginalCanvasHeight = originalCanvasHeight;
            }

            public double Width { get; }

            public double Height { get; private set; }

            public Line Line { get; }

            public int Unit { get; }

            public double OriginalCanvasWidth { get; }

            public double OriginalCanvasHeight { get; }

            public void SetHeight(double height)
            {
                Height = height;
            }
        }
    }
}
