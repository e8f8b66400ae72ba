using FileInfoIO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ExplorerPlugins.EvraNo
{
    /// <summary>
    /// This Window is for showing the content of the Meta-Data from file in a new Window.
    /// Interaction logic for FileInfoWindowUI.xaml
    /// </summary>
    public partial class FileInfoWindowUI : Window
    {
        /// <summary>
        /// A Property for closing the View.
        /// </summary>
        public bool ShouldClose { get; set; }

        /// <summary>
        /// Initialize the new View
        /// </summary>
        /// <param name="fileName">Name of the File where the data from comes from</param>
        public FileInfoWindowUI(string fileName)
        {
            // The named controls must exist before the view model runs, because its constructor
            // fills the list box and changes the close button.
            InitializeComponent();
            FileInfoWindowViewModel vM = new FileInfoWindowViewModel(this, fileName);
            DataContext = vM;
            // The constructor cannot close a window that is not shown yet, so the caller is
            // expected to read ShouldClose and skip showing it.
            if (vM.ShouldBeClosed)
            {
                ShouldClose = true;
                return;
            }
        }

        private void GridMain_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler is attached in the item template, so each list row's grid raises it once
            // when it loads.
            Grid g = sender as Grid;

            //only handle grids
            if (g != null)
            {
                //convert all children to textblocks
                List<TextBlock> textBlocks = g.Children.OfType<TextBlock>().ToList();

                //check if the first textblock is displaying the info name
                if (textBlocks[0].Text == "Info Name:")
                {
                    //check if the second textblock is displaying the info value
                    if (textBlocks[1].Text == "Info Value:")
                    {
                        //change the title row
                        BrushConverter bc = new BrushConverter();
                        foreach (TextBlock tb in textBlocks)
                        {
                            tb.Background = (Brush)bc.ConvertFromString("#282a2a");
                            tb.Foreground = (Brush)bc.ConvertFromString("#0397fe");
                        }
                    }
                }
                // Unhooking keeps the colours from being applied again if the row grid is loaded a
                // second time.
                g.Loaded -= GridMain_Loaded;
            }
        }
    }
}
