/*
 * Plugin giving two decimal place counts, one for display; inside this namespace it takes
 * precedence over System.IFormatProvider.
 */
using Brinevex.Modularity;
using System;

namespace Brinevex.Pos.Core
{
    public interface IFormatProvider : IPlugin
    {
        int NumberOfDecimalPlaces { get; }

        int NumberOfDecimalPlacesDisplay { get; }

     
    }
}
