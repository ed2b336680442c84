using System.Collections.Generic;
using System.ComponentModel;

namespace ExtIO_RTLSDR_u8.MVVM
{
    /// <summary>
    /// Raises PropertyChanged for a property and for every property that depends on it.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the name, then each property marked [DependsOnProperty(name)].
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

            foreach (var property in this.GetType().GetProperties())
            {
                foreach (DependsOnPropertyAttribute dependsOn in property.GetCustomAttributes(typeof(DependsOnPropertyAttribute), true))
                {
                    if (dependsOn.PropertyName == propertyName)
                        this.OnPropertyChanged(property.Name);
                }
            }
        }

        /// <summary>
        /// Stores the value and raises the change only when it differs from the old one.
        /// </summary>
        protected bool PropertyChangeVal<T>(string propertyName, ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            this.OnPropertyChanged(propertyName);
            return true;
        }
    }
}
