using System.Windows;
using Brinevex.Common.Logging;

namespace Brinevex.Pos.Management.PaymentTypes
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
