using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Management.Customers
{
    /// <summary>
    /// Defines <see cref="Country"/> view contract.
    /// </summary>
    public interface ICountryView
    {
        /// <summary>
        /// Gets or sets edit mode.
        /// </summary>
        EditMode EditMode { get; set; }

        /// <summary>
        /// Event is raised when country is changed within country view.
        /// </summary>
        event EventHandler<CountryChangedEventEventArgs> CountryChanged;

        /// <summary>
        /// Gets or sets <see cref="Country"/>.
        /// </summary>
        Country Country { get; set; }
    }
}
