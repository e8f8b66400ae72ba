// Stand-in for the missing BranelorUserControls library: only the members this program calls.
namespace BranelorUserControls.InputDialog
{
    /// <summary>
    /// Data of the InputDialog: the prompt, the text the user edits and whether the dialog shows
    /// its title line.
    /// </summary>
    public class InputDalogViewModel : NotifyBase
    {
        private string inputText = string.Empty;
        private string promptText = string.Empty;
        private bool titleVisible = true;

        public string InputText
        {
            get => inputText;
            set { inputText = value; OnChanged(); }
        }

        public string PromptText
        {
            get => promptText;
            set { promptText = value; OnChanged(); }
        }

        public bool TitleVisible
        {
            get => titleVisible;
            set { titleVisible = value; OnChanged(); }
        }
    }
}
