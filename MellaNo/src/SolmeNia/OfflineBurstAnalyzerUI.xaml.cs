/*
 * Code-behind for the offline burst analyzer view. After the XAML loads, each of the seven
 * parameter text boxes selects its whole text when it gets focus, so a typed value replaces the
 * old one.
 */
using System.Windows.Controls;
using System.Windows;

namespace MellaNo.SolmeNia
{
    public partial class OfflineBurstAnalyzerUI : UserControl
    {
        public OfflineBurstAnalyzerUI()
        {
            this.InitializeComponent();
            // Each handler captures its own text box, so focus selects only that box's text.
            this.MaxIntervalStartTextBox.GotFocus += (sender, e) => { this.MaxIntervalStartTextBox.SelectAll(); };
            this.MaxIntervalEndTextBox.GotFocus += (sender, e) => { this.MaxIntervalEndTextBox.SelectAll(); };
            this.MinIntervalBetweenTextBox.GotFocus += (sender, e) => { this.MinIntervalBetweenTextBox.SelectAll(); };
            this.MinDurationTextBox.GotFocus += (sender, e) => { this.MinDurationTextBox.SelectAll(); };
            this.MinNumberOfSpikesInBurstTextBox.GotFocus += (sender, e) => { this.MinNumberOfSpikesInBurstTextBox.SelectAll(); };
            this.MinChannelsActiveTextBox.GotFocus += (sender, e) => { this.MinChannelsActiveTextBox.SelectAll(); };
            this.MinSimultaneousChannelsTextBox.GotFocus += (sender, e) => { this.MinSimultaneousChannelsTextBox.SelectAll(); };
        }
    }
}
