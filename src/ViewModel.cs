/*
 * Base class that raises property-change notifications for data binding.
 */
using System.ComponentModel;

namespace Circuit
{
    public abstract class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // A local copy keeps the null check and the call on the same handler.
            var h = PropertyChanged;
            if (h != null)
                h(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
