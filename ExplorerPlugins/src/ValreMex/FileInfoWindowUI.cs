namespace ExplorerPlugins.ValreMex
{
    /// <summary>
    /// Interaction logic for FileInfoWindow.xaml
    /// </summary>
    public partial class FileInfoWindowUI : System.Windows.Window
    {
        // Properties.............................................................

        public bool ShouldClose { get; set; }

        // Constructors + event handlers + other methods .........................

        /// <summary>
        /// The file name is the absolute path to the file.
        /// </summary>
        /// <param name="fileName"></param>
        public FileInfoWindowUI(string fileName)
        {
            // InitializeComponent must run before the view model is built, because the view model
            // writes to ListBoxFileInfoData, ButtonClose and Title.
            InitializeComponent();

            var viewModel = new FileInfoWindowViewModel(this, fileName);
            this.DataContext = viewModel;
            // The constructor cannot close a window that was never shown, so the caller reads
            // ShouldClose and decides whether to show it.
            if (viewModel.ShouldBeClosed)
            {
                this.ShouldClose = true;
            }
        }

        /// <summary>
        /// If the Info TextBlock it's the Info name or Info value its colored
        /// </summary>
        /// <param name="b"></param>
        /// <param name="e"></param>
        private void Grid_Loaded(object b, System.Windows.RoutedEventArgs e)
        {
            // Runs once per row of the list; only the header row with "Info Name:" and "Info
            // Value:" gets the colours.
            if (b is System.Windows.Controls.Grid grid)
            {
                System.Collections.Generic.List<System.Windows.Controls.TextBlock>? textBox = null;

                if (grid != null)
                {
                    textBox = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OfType<System.Windows.Controls.TextBlock>(grid.Children));
                }
                // Indexes 0 and 1 rely on the item template holding exactly two TextBlocks, name
                // first.
                if (textBox![0].Text == "Info Name:" && textBox[1].Text == "Info Value:")
                {
                    foreach (System.Windows.Controls.TextBlock tb in textBox)
                    {
                        System.Windows.Media.BrushConverter bc = new System.Windows.Media.BrushConverter();
                        tb.Background = (System.Windows.Media.Brush?)bc.ConvertFromString("#282a2a");
                        tb.Foreground = (System.Windows.Media.Brush?)bc.ConvertFromString("#0397fe");
                    }
                }
                // Unhooked after the first run so a later Loaded on the same row grid does not
                // restyle it.
                grid.Loaded -= Grid_Loaded;
            }
        }
    }
}
