/*
 * Code-behind for an overview control that lists chart surfaces. Each surface is handed to its
 * view model when initialised. When a surface's size changes, the list and its item containers are
 * resized to fill the control minus its padding. A left click on a tagged surface is passed to the
 * control's view model as a channel selection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using AlvaLio.Common;

using SciChart.Charting.Visuals;

namespace AlvaLio.PsthDisplay
{
   /// <inheritdoc cref="UserControl" />
   /// <summary>
   /// Interaction logic for PsthAnalyzerOverviewDisplay.xaml
   /// </summary>
   public partial class PsthAnalyzerOverviewDisplay : UserControl
   {
      #region Constructor

      public PsthAnalyzerOverviewDisplay()
      {
         InitializeComponent();
      }

      #endregion

      #region Methods

      /// <summary>
      /// Stores the surface on its view model. Nothing happens when the sender is not a
      /// SciChartSurface or its DataContext is not a TraceDisplayViewModelBase.
      /// </summary>
      private void PlotSurface_OnInitialized(object sender, EventArgs e)
      {
         var plotSurface = sender as SciChartSurface;
         if (plotSurface?.DataContext is TraceDisplayViewModelBase viewModel)
         {
            viewModel.PlotSurface = plotSurface;
         }
      }

      private void PlotSurface_OnSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
      {
         // The new size belongs to the surface that raised the event, not to this control.
         ListView.Height = e.NewSize.Height - Padding.Top - Padding.Bottom;
         ListView.Width = e.NewSize.Width - Padding.Left - Padding.Right;
         foreach (var item in ListView.Items)
         {
            // Only items whose containers have been generated are resized; ContainerFromItem
            // returns null for the rest.
            if (ListView.ItemContainerGenerator.ContainerFromItem(item) is ListViewItem listViewItem)
            {
               listViewItem.Height = ListView.Height;
               listViewItem.Width = ListView.Width;
            }
         }
      }

      private void PlotSurface_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
      {
         // Tag must hold a DisplayIdent and DataContext must be a
         // PsthAnalyzerOverviewDisplayViewModel, or the casts throw.
         if (sender is SciChartSurface plotSurface && plotSurface.Tag != null)
         {
            ((PsthAnalyzerOverviewDisplayViewModel)DataContext).OnEvtChannelDisplaySelected((DisplayIdent)plotSurface.Tag);
         }
      }

      #endregion
   }
}
