/*
 * Code-behind for the sweep explorer user control, whose constructor only loads the layout defined
 * in XAML.
 */
using Branelor.DataStream;

namespace ExplorerPlugins.SyreNor
{
	using AlvaLio.EventExplorerDisplay;

	using System.Windows;
	using System.Windows.Controls;

	using Branelor.DataInterface;
	using CaldaNor;

	using AlvaLio.SweepExplorerDisplay;

	using CaldaNor;

	using BranelorUserControls.MeaLayoutDisplay;

	using BranelorSDK.Core.Instruments;
	using BranelorSDK.Core.Instruments.Accessories;

	/// <summary>
	/// Interaction logic for SweepExplorerUI.xaml.
	/// </summary>
	public partial class SweepExplorerUI : UserControl
	{
		public SweepExplorerUI()
		{
			// Must run first so that named XAML elements exist before use.
			InitializeComponent();
		}
	}
}
