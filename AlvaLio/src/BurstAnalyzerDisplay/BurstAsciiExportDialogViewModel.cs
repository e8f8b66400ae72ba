/*
 * Dialog view model for burst ASCII export. It owns the ASCII format and the four section configs,
 * and it forwards every change inside a section as a change of that section's property. The
 * electrode selection lives in multiwellLayoutSettings button states. SetLayout stores the layout
 * for one array and re-initializes those states with Select. The select-all and deselect-all
 * commands rewrite the states and then redraw the panel. GetSelectedElectrodes and the export
 * command's enable check both read that same state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Branelor.MeaConfigurations;
using BranelorUserControls;
using WpfTools.MVVM;

namespace AlvaLio.BurstAnalyzerDisplay
{
    public class BurstAsciiExportDialogViewModel : ViewModelBase
    {
        private EnAsciiFormat asciiFormat;
        private readonly MultiwellLayoutSettings multiwellLayoutSettings;
        private int arrayIndex;
        private MeaLayout layout;

        /// <summary>
        /// The initial format is one file per parameter.
        /// </summary>
        public BurstAsciiExportDialogViewModel()
        {
            AsciiFormat = EnAsciiFormat.OneFilePerParameter;

            BurstExportConfig = new BurstExportConfig();
            // Forwarding under the section's own name lets bindings on the section property
            // re-evaluate whenever any of its flags change.
            BurstExportConfig.PropertyChanged += ( sender, args ) => OnChanged( nameof( BurstExportConfig ) );
            AggregatedBurstExportConfig = new AggregatedBurstExportConfig();
            AggregatedBurstExportConfig.PropertyChanged += ( sender, args ) => OnChanged( nameof( AggregatedBurstExportConfig ) );

            NetworkBurstExportConfig = new BurstExportConfig();
            NetworkBurstExportConfig.PropertyChanged += ( sender, args ) => OnChanged( nameof( NetworkBurstExportConfig ) );
            AggregatedNetworkBurstExportConfig = new AggregatedBurstExportConfig();
            AggregatedNetworkBurstExportConfig.PropertyChanged += ( sender, args ) => OnChanged( nameof( AggregatedNetworkBurstExportConfig ) );

            this.CmdExport = new ActionCommand( this.CmdExportExecute, this.CmdExportCanExcecute );
            this.CmdSelectAllElectrodes = new ActionCommand( this.CmdSelectAllElectrodesExecute, this.CmdSelectAllElectrodesCanExcecute );
            this.CmdDeselectAllElectrodes = new ActionCommand( this.CmdDeselectAllElectrodesExecute, this.CmdDeselectAllElectrodesCanExcecute );

            this.multiwellLayoutSettings = new MultiwellLayoutSettings();
            this.MultiwellLayout = new MultiwellLayoutViewModel();
            // Expects the Window itself as the command parameter; any other parameter fails the
            // cast.
            this.CloseCommand = new ActionCommand( a => ((Window)a).Close(), a => true );
        }

        
        /// <summary>
        /// The dialog code-behind overwrites this with the panel's own view model.
        /// </summary>
        public MultiwellLayoutViewModel MultiwellLayout { get; set; }

        public EnAsciiFormat AsciiFormat
        {
            get => this.asciiFormat;
            set
            {
                this.asciiFormat = value;
                this.OnChanged( nameof( this.AsciiFormat ) );
            }
        }

        public BurstExportConfig BurstExportConfig { get; }

        public AggregatedBurstExportConfig AggregatedBurstExportConfig { get; }

        public BurstExportConfig NetworkBurstExportConfig { get; }

        public AggregatedBurstExportConfig AggregatedNetworkBurstExportConfig { get; }

        public ICommand CloseCommand { get; set; }

        public ICommand CmdSelectAllElectrodes { get; set; }

        /// <summary>
        /// Flips only buttons in Deselect state; buttons in any other state keep theirs. The panel
        /// is then redrawn from the updated settings with the stored layout.
        /// </summary>
        private void CmdSelectAllElectrodesExecute( object param )
        {
            foreach ( MeaButtonStateInfo state in this.multiwellLayoutSettings.GetMeaButtonStates().Values )
            {
                if ( state.ButtonState == BranelorUserControls.ButtonPanelItem.EnMeaButtonState.Deselect )
                {
                    state.ButtonState = BranelorUserControls.ButtonPanelItem.EnMeaButtonState.Select;
                }
            }

            MultiwellLayout.InitializeLayout( false, this.layout, this.multiwellLayoutSettings, BranelorUserControls.ButtonPanelViewModel.EnButtonPanelType.SelectionPanel, ButtonPanelItem.EnMeaButtonState.Select );
        }

        /// <summary>
        /// Only checks that a panel view model exists, not that SetLayout has supplied a layout.
        /// </summary>
        private bool CmdSelectAllElectrodesCanExcecute( object param )
        {
            return this.MultiwellLayout != null;
        }

        public ICommand CmdDeselectAllElectrodes { get; set; }

        private void CmdDeselectAllElectrodesExecute( object param )
        {
            foreach ( MeaButtonStateInfo state in this.multiwellLayoutSettings.GetMeaButtonStates().Values )
            {
                if ( state.ButtonState == BranelorUserControls.ButtonPanelItem.EnMeaButtonState.Select )
                {
                    state.ButtonState = BranelorUserControls.ButtonPanelItem.EnMeaButtonState.Deselect;
                }
            }

            this.MultiwellLayout.InitializeLayout( false, this.layout, this.multiwellLayoutSettings, BranelorUserControls.ButtonPanelViewModel.EnButtonPanelType.SelectionPanel, ButtonPanelItem.EnMeaButtonState.Select);
        }

        private bool CmdDeselectAllElectrodesCanExcecute( object param )
        {
            return this.MultiwellLayout != null;
        }


        public ICommand CmdExport { get; set; }

        private void CmdExportExecute( object param )
        {
        }

        /// <summary>
        /// True once at least one button is in Select state. It is false for an empty state map,
        /// and also false if the settings were null.
        /// </summary>
        private bool CmdExportCanExcecute( object param )
        {
            return this.multiwellLayoutSettings?.GetMeaButtonStates().Values.Any( _ => _.ButtonState == BranelorUserControls.ButtonPanelItem.EnMeaButtonState.Select ) ?? false;
        }

        /// <summary>
        /// The array index goes into the settings before the per-array layout is extracted.
        /// RefreshLayout then re-initializes button states with Select as the state, so selections
        /// made by hand before this call are not kept.
        /// </summary>
        public void SetLayout( MeaLayout layout, int selectedArrayIndex )
        {
            this.arrayIndex = selectedArrayIndex;
            this.multiwellLayoutSettings.SelectedArrayIndex = this.arrayIndex;
            this.layout = MeaLayout.GetMeaLayoutForArray( this.arrayIndex, layout);
            this.RefreshLayout();
        }

        public bool HasLayout()
        {
            return this.layout != null;
        }

        public void RefreshLayout()
        {
            // Does nothing until the panel, the settings and a layout are all present, so the call
            // from the dialog constructor has no effect before SetLayout.
            if ( this.MultiwellLayout != null && this.multiwellLayoutSettings != null && this.layout != null )
            {
                // The flag is false only when the layout reports exactly one array; for example, 1
                // gives false while 2 gives true.
                this.layout.IsSingleWellFromMultiWell = this.layout.GetNumberOfArrays() != 1;

                this.multiwellLayoutSettings.InitButtonStates( this.layout, null, BranelorUserControls.ButtonPanelItem.EnMeaButtonState.Select );
                MultiwellLayout.InitializeLayout( false, this.layout, this.multiwellLayoutSettings, BranelorUserControls.ButtonPanelViewModel.EnButtonPanelType.SelectionPanel, ButtonPanelItem.EnMeaButtonState.Select );
            }
        }

        /// <summary>
        /// Keys of buttons in Select state, sorted ascending, for example {12: Select, 3: Select,
        /// 7: Deselect} gives [3, 12]. Each call builds a new list.
        /// </summary>
        public List<int> GetSelectedElectrodes()
        {
            if( this.multiwellLayoutSettings == null ) return new List<int>();
            return this.multiwellLayoutSettings.GetMeaButtonStates()
                .Where( _ => _.Value.ButtonState == BranelorUserControls.ButtonPanelItem.EnMeaButtonState.Select )
                .Select( _ => _.Key )
                .OrderBy( _ => _ )
                .ToList();

        }
    }
}
