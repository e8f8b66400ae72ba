// Stand-in for the missing BranelorUserControls library: only the members this program calls.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BranelorUserControls
{
    /// <summary>
    /// Raises PropertyChanged for the view models of this library.
    /// </summary>
    public abstract class NotifyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
