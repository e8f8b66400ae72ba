namespace ExplorerPlugins.EvraNo
{
	using System.Windows;
	using System.Windows.Controls;

	using AlvaLio.EventExplorerDisplay;
	using AlvaLio.SpikeExplorerDisplay;
	using BranelorUserControls.MeaLayoutDisplay;



	/// <summary>
	/// Interaction logic for SpikeExplorerUI.xaml
	/// </summary>
	public partial class SpikeExplorerUI : UserControl
	{
		#region Properties

		/// <summary>
		/// Cast on every access, so the handlers below throw if the DataContext is null or of
		/// another type when an event arrives.
		/// </summary>
		private SpikeExplorerViewModel SpikeExplorerViewModel => (SpikeExplorerViewModel)this.DataContext;

		#endregion

		#region Construction

		/// <summary>Ctor</summary>
		public SpikeExplorerUI () : base ()
		{
			this.InitializeComponent();
			// Subscribed in code rather than XAML, so the cursor moves the spike display alongside
			// the selection events wired in markup.
			this.EventsExplorer.EvtTotalEventCursorPositionChanged += UpdateDisplayControl;
		} //SpikeExplorerUI

		#endregion

		#region Methods


		#region Event Handler
		/// <summary>handle events from the event explorer</summary>
		private void UpdateDisplayControl (double data)
		{
			this.SpikeExplorerViewModel.SpikeExplorerDisplayVm.SetXRange (data, true);
			//Update the display for the corresponding time point
		} //UpdateDisplayControl

		private void EventsExplorer_EvtEventSelection (EventElementSelectionEventArgs obj)
		{
			// A selection without a coordinate leaves the spike display's range unchanged; only
			// the start X1 sets the new range.
			if (obj.EventCoordinate != null)
			{
				this.SpikeExplorerViewModel.SpikeExplorerDisplayVm.SetXRange (obj.EventCoordinate.X1, true);
				//Update the display for the corresponding time range
			}
		} //EventsExplorer_EvtEventSelection

		private void EventsExplorer_EvtEventPanelSelection (EventPanelSelectionEventArgs e)
		{
			this.SpikeExplorerViewModel.HandleEventPanelSelection (e);
		} //EventsExplorer_EvtEventPanelSelection
		#endregion
		#endregion

	}//class SpikeExplorerUI
}
