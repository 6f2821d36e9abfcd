/*
 * Adds an entry to the Products region that opens a dialog for recalculating moving-average
 * prices.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Management;
using Brinevex.Pos.Management.Core;
using Brinevex.Pos.MovingAveragePrice.Views;
using System.Windows;
using System.Windows.Media;

namespace Brinevex.Pos.MovingAveragePrice
{
    [Plugin]
    [Region("Products")]
    [MinVersion(MovingAveragePriceModule.MIN_VERSION)]
    public class RecalculateProductsPlugin : IPresentationPlugin
    {
        /// <summary>
        /// Parsed once for all instances; freezing makes the geometry immutable, so it can be
        /// shared across threads.
        /// </summary>
        private static readonly Geometry _icon;

        static RecalculateProductsPlugin()
        {
            _icon = Geometry.Parse("M6,16.5L3,19.44V11H6M11,14.66L9.43,13.32L8,14.64V7H11M16,13L13,16V3H16M18.81,12.81L17,11H22V16L20.21,14.21L13,21.36L9.53,18.34L5.75,22H3L9.47,15.66L13,18.64");
            _icon.Freeze();
        }

        public int DisplayIndex => 0;
        public Geometry Icon => _icon;
        public string Name => Brinevex.Common.Text.TranslationService.GetTranslation("MovingAveragePrice.Recalculate");

        public string SecurityKey => null;
        public bool IsVisible => true;

        /// <summary>
        /// Each call publishes a dialog event with a new view, so every opening starts from a fresh
        /// dialog.
        /// </summary>
        public void Initialize()
        {
            EventAggregator.Instance.GetEvent<DialogViewEvent>().Publish(new DialogViewPayload() { Content = new RecalculateMovingAveragePriceView(), Title = Brinevex.Common.Text.TranslationService.GetTranslation("MovingAveragePrice.Recalculate.Title") });
        }
    }
}
