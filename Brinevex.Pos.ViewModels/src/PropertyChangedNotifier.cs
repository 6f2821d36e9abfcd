using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Brinevex.Pos.ViewModels
{
    /// <summary>
    /// Raises PropertyChanged by name or by a property expression such as () => Name.
    /// </summary>
    public abstract class PropertyChangedNotifier : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// An empty name tells bindings that every property changed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }
    }
}
