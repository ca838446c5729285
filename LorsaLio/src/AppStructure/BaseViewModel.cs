using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LorsaLio.AppStructure
{
    /// <summary>
    /// Base of every view model that ViewFactory binds to a page or content view. Change
    /// notification is raised on the calling thread; MAUI's bindings move it to the main thread.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set by ViewFactory to the navigation of the page this view model is bound to; null for
        /// content views created without one.
        /// </summary>
        public ViewModelNavigation Navigation { get; set; }

        /// <summary>
        /// Stores the value and raises PropertyChanged when it differs from the stored one.
        /// </summary>
        /// <returns>true if the value changed, false if it was equal</returns>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
