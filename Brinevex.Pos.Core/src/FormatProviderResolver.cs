using Brinevex.Modularity.Infrastructure;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// The number format of the loaded modules: the <see cref="IFormatProvider"/> that ranks first
    /// by its Order attribute, or two decimal places when no module gives one.
    /// </summary>
    public static class FormatProviderResolver
    {
        public static IFormatProvider GetInstance()
        {
            return BrinevexContainer.Resolve<ItemsLocator>()?.Get<IFormatProvider>() ?? new TwoDecimalPlaces();
        }

        private class TwoDecimalPlaces : IFormatProvider
        {
            public int NumberOfDecimalPlaces => 2;

            public int NumberOfDecimalPlacesDisplay => 2;

            public void Initialize()
            {
            }
        }
    }
}
