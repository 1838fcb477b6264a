/*
 * Lets a view model tell bound views which of its properties changed by raising PropertyChanged
 * with that property's name.
 */
using System.ComponentModel;

namespace CustomAction
{
    /// <summary>
    /// Tells bound views which property changed.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            // Copied to a local first, so a handler removed on another thread between the check
            // and the call can't leave a null to invoke.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
