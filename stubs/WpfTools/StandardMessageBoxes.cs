// Stand-in for the missing WpfTools library: only the members this program calls.
using System.Windows;

namespace WpfTools
{
    /// <summary>
    /// The program's standard message boxes for errors and warnings.
    /// </summary>
    public static class StandardMessageBoxes
    {
        public static void DisplayStandardErrorMessage(string message)
        {
            MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void DisplayStandardWarningMessage(string message)
        {
            MessageBox.Show(message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
