using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BribeRa.Mobile.Helpers.Models
{
    /// <summary>
    /// Base for models and view models that bindings watch.
    /// </summary>
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Without a name, the calling property's name is raised.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
