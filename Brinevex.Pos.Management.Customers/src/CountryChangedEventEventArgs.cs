/*
 * Carries the outcome of a country edit: the edit mode, the country, and whether the user canceled
 * it.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Management.Customers
{
    public class CountryChangedEventEventArgs : EventArgs
    {
        public EditMode EditMode { get; set; }

        public Country Country { get; set; }

        public bool IsCanceled { get; set; }
    }
}
