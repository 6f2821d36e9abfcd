/*
 * Wraps a shift report for display: the payment list and user are read straight from the wrapped
 * report, and the total is worked out from the payments on every read rather than stored.
 */
using System.Collections.Generic;
using System.Linq;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.ViewModels
{
    public class ShiftReportViewModel : ViewModelBase
    {
        Core.Models.ShiftReport _report;

        public ShiftReportViewModel(Core.Models.ShiftReport report)
        {
            this.Report = report;
        }

        public Core.Models.ShiftReport Report {
            get{
                return _report;
            }
            set {
                _report = value;
            }
        }

        public List<Payment> Payments
        {
            get
            {
                return this.Report.Payments;
            }
        }

        public User User
        {
            get
            {
                return Report.User;
            }
        }

        /// <summary>
        /// Summed afresh on each get, so payments of 10.50 and 4.25 give 14.75; a missing report or
        /// a missing payment list yields zero.
        /// </summary>
        public decimal Total
        {
            get
            {
                if (this.Report != null && this.Report.Payments != null)
                {
                    return this.Report.Payments.Sum(x => x.Amount);
                }
                else
                {
                    return 0m;
                }

            }
        }
    }
}
