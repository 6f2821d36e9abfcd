using System;
using System.Collections.ObjectModel;

namespace Brinevex.Modularity
{
    /// <summary>
    /// Defines catalog item.
    /// </summary>
    /// <example>
    /// This sample shows how to call the <see cref="CatalogItem"/> class.
    /// <code>
    /// catalog.Items.Add(new CatalogItem("name", typeof(MyPlugin)));
    /// </code>
    /// </example>
    public class CatalogItem
    {
        #region Fields
        private Collection<string> _dependencies;
        private string _i18nKey;
        #endregion Fields

        public CatalogItem()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CatalogItem"/> class.
        /// </summary>
        /// <param name="name">Catalog item name.</param>
        /// <param name="type">Type.</param>
        public CatalogItem(string name, Type type) : this()
        {
            this.Name = name;
            this.Type = type;
        }

        public CatalogItem(string name, Type type, params string[] dependencies)
            : this(name, type)
        {
            // Passing null for the params array gives a Collection wrapping null, which throws
            // when the collection is used.
            this.Dependencies = new Collection<string>(dependencies);
        }

        /// <summary>
        /// Gets collection of dependencies for this catalog item.
        /// </summary>
        /// <value>Collection of dependencies.</value>
        public Collection<string> Dependencies
        {
            get
            {
                if (this._dependencies == null)
                {
                    this._dependencies = new Collection<string>();
                }

                return this._dependencies;
            }
            set
            {
                this._dependencies = value;
            }
        }

        /// <summary>
        /// Gets or sets catalog item type.
        /// </summary>
        /// <value>Assembly type.</value>
        public Type Type { get; set; }

        /// <summary>
        /// Gets or sets catalog item name.
        /// </summary>
        /// <value>Catalog item name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets catalog item initialization type.
        /// </summary>
        /// <value>Catalog item initialization type.</value>
        public InitializationType InitializationType { get; set; }

        public ModuleState State { get; set; }

        /// <summary>
        /// Gets or sets catalog item localization key.
        /// </summary>
        /// <value>Catalog item localization key if specified, item name otherwise.</value>
        public string I18nKey
        {
            get
            {
                // Falls back to Name when no key was given.
                return this._i18nKey ?? this.Name;
            }
            set
            {
                this._i18nKey = value;
            }
        }

        /// <summary>
        /// Gets whether catalog item has any dependencies.
        /// </summary>
        /// <value>Whether catalog item has dependencies.</value>
        public bool HasDependencies
        {
            get
            {
                // Reads the field directly so that checking does not create an empty collection.
                return this._dependencies != null && this._dependencies.Count > 0;
            }
        }

        /// <summary>
        /// Gets whether item is a module.
        /// </summary>
        public bool IsModule
        {
            get
            {
                return typeof(IModule).IsAssignableFrom(this.Type);
            }
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
