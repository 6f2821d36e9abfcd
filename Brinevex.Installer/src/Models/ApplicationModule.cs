/*
 * Holds one installer module's display data and its selection state. IsSelected and IsExpanded
 * raise PropertyChanged so that bound views follow checkbox and expansion changes. The other
 * properties are plain values without change notification.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Brinevex.Installer.Models
{
    public class ApplicationModule : INotifyPropertyChanged
    {
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Name { get; set; }
        public string Path { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Full folder paths of other modules that are deleted together with this one. It may be
        /// null.
        /// </summary>
        public List<string> Dependencies { get; set; }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Starts true, so a module shows expanded until the user collapses it.
        /// </summary>
        private bool _isExpanded = true;

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        public string Url { get; set; }

        /// <summary>
        /// An icon path string; modules read from a manifest without one get a default.
        /// </summary>
        public object Icon { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// The module's folder name under Modules, which names its files and its updates.
        /// </summary>
        public string ModuleName => System.IO.Path.GetFileName(Path);

        /// <summary>
        /// The newer version that the update source offers, if any.
        /// </summary>
        public Brinevex.Realm.Models.Update Update { get; set; }
    }
}
