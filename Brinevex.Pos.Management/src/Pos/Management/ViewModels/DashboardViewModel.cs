/*
 * Loads the dashboard's four chart series from the reporting service. The constructor calls
 * Reload, and Reload can be called again to refresh. Reload fills all four lists first and raises
 * the change notifications afterwards.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core.Models.Reporting;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Management.ViewModels
{
    /// <summary>
    /// The dashboard's figures from the reporting service: this year's sales by month and this
    /// month's best selling products, groups and customers.
    /// </summary>
    public class DashboardViewModel : ViewModelBase
    {
        public DashboardViewModel()
        {
            Reload();
        }

        /// <summary>
        /// Replaced as a whole list on each Reload and never changed in place, so the property
        /// change notification is the only update signal.
        /// </summary>
        public List<ChartItem> MonthlySales { get; private set; }

        public List<ChartItem> TopSellingProducts { get; private set; }

        public List<ChartItem> TopSellingGroups { get; private set; }

        public List<ChartItem> TopCustomers { get; private set; }

        public void Reload()
        {
            var service = BrinevexContainer.Resolve<IReportingService>();
            var today = DateTime.Today;
            // The current month runs from day 1 of this month (start) to day 1 of the next month
            // (end). AddMonths moves a December start to January of the following year.
            var start = new DateTime(today.Year, today.Month, 1);
            var end = start.AddMonths(1);

            // Monthly sales cover the whole calendar year, while the three top lists below cover
            // only the current month.
            MonthlySales = service.GetMonthlySales(today.Year).ToList();
            TopSellingProducts = service.GetTopSellingProducts(start, end).ToList();
            TopSellingGroups = service.GetTopSellingGroups(start, end).ToList();
            TopCustomers = service.GetTopCustomers(start, end).ToList();

            // All four notifications are raised only after every query has returned, so an
            // exception during loading leaves the earlier lists in place and unannounced.
            OnPropertyChanged(nameof(MonthlySales));
            OnPropertyChanged(nameof(TopSellingProducts));
            OnPropertyChanged(nameof(TopSellingGroups));
            OnPropertyChanged(nameof(TopCustomers));
        }
    }
}
