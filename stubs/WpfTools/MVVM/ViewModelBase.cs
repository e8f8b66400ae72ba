// Stand-in for the missing WpfTools library: only the members this program calls.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WpfTools.MVVM
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the property that changed.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged on the calling thread. Without an argument the name of the
        /// calling property (or method) is used.
        /// </summary>
        protected void OnChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
