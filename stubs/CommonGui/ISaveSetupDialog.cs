// Stand-in for the missing CommonGui library: only the members this program calls.
namespace CommonGui
{
    /// <summary>
    /// The dialog that asks for the name and description of an experiment setup to be saved.
    /// </summary>
    public interface ISaveSetupDialog
    {
        /// <summary>
        /// Shows the dialog with these values; true when the user confirmed.
        /// </summary>
        bool? ShowSaveDialog(string directory, string baseFileName, string description, string extension);

        /// <summary>
        /// The file name the user entered (without folder).
        /// </summary>
        string BaseFileName { get; }

        string Description { get; }
    }
}
