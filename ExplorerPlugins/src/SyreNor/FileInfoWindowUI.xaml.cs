/*
 * Dialog that shows a file's info rows. The constructor builds a FileInfoWindowViewModel for the
 * file, makes it the DataContext, and copies the model's ShouldBeClosed flag into ShouldClose.
 * GridMain_Loaded recolours the text blocks of a grid, but only when that grid holds the header
 * row.
 */
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ExplorerPlugins.SyreNor
{
    /// <summary>
    /// Interaction logic for FileInfoWindowUI.xaml
    /// </summary>
    public partial class FileInfoWindowUI : Window
    {
        public bool ShouldClose { get; set; }

        public FileInfoWindowUI(string fileName)
        {
            InitializeComponent();

            FileInfoWindowViewModel viewModel = new FileInfoWindowViewModel(this, fileName);
            DataContext = viewModel;

            // The constructor does not close the window itself. Whoever creates it has to read
            // ShouldClose and act on it.
            if (viewModel.ShouldBeClosed) { 
            
                ShouldClose = true;
            
            }

        }

        private void GridMain_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = sender as Grid;

            if (grid != null){

                List<TextBlock> textBlocks = grid.Children.OfType<TextBlock>().ToList();

                // The two labels match the header InfoItem that FileInfoWindowViewModel puts first
                // in AllInfos, so only the header row's grid is restyled.
                if(textBlocks[0].Text == "Info Name:"){
                    if(textBlocks[1].Text == "Info Value:"){
                        foreach(TextBlock t in textBlocks){
                            BrushConverter bc = new BrushConverter();
                            t.Background = (Brush)bc.ConvertFromString("#282a2a");
                            t.Foreground = (Brush)bc.ConvertFromString("#0397fe");
                        }
                    }
                }

                // Unsubscribing means the check and recolouring run at most once per grid, even if
                // the grid raises Loaded again.
                grid.Loaded -= this.GridMain_Loaded;
            }

        }
    }
}
