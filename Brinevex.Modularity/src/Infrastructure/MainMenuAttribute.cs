using System;

namespace Brinevex.Modularity.Infrastructure
{
    /// <summary>
    /// Specifies main menu header.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public class MainMenuAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets menu header.
        /// </summary>
        /// <value>Menu header.</value>
        public string Header { get; set; }

        /// <summary>
        /// Gets or sets parent header.
        /// </summary>
        /// <value>Parent header.</value>
        public string Parent { get; set; }

        /// <summary>
        /// Gets or sets whether to start new group that will be seperated by a separator form other items.
        /// </summary>
        /// <value><c>true</c> to start new group, otherwise <c>false</c>.</value>
        public bool StartNewGroup { get; set; }

        public string ShortcutKey
        {
            get;
            set;
        }

        public int DisplayIndex { get; set; }
    }
}
