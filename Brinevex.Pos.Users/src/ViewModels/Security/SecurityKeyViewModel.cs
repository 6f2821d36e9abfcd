/*
 * Wraps one security key for the security list and passes Level edits straight through to the
 * wrapped key object, which saving later sends. Index and Description are read only from ordered
 * keys. Any other key gets Index 0, so it sorts ahead of positive indexes, and a null Description.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.ViewModels;

namespace Brinevex.Pos.Users.ViewModels.Security
{
    public class SecurityKeyViewModel : ViewModelBase
    {
        public SecurityKeyViewModel(SecurityKey key, bool canEdit)
        {
            this.Key = key;
            this.CanEdit = canEdit;
        }

        public int Index { get { return (Key as OrderedSecurityKey)?.Index ?? 0; } }

        public SecurityKey Key
        {
            get;
            private set;
        }

        public bool CanEdit { get; private set; }

        public string Name { get { return this.Key.Name; } }

        public string Description { get { return (Key as OrderedSecurityKey)?.Description; } }

        public int Level
        {
            get
            {
                return this.Key.Level;
            }
            set
            {
                // Only a real change writes the key and raises PropertyChanged.
                if (value != this.Key.Level)
                {
                    this.Key.Level = value;
                    this.OnPropertyChanged(nameof(Level));
                }
            }
        }

        /// <summary>
        /// Falls back to Name when the key has no display name.
        /// </summary>
        public string DisplayName { get { return this.Key.DisplayName ?? this.Key.Name; } }
    }
}
