using System.Linq;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.CashRegisters.ViewModels;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Storage.Local.Services;
using Brinevex.Tests.Storage;
using Xunit;

namespace Brinevex.Tests.Management
{
    [Collection(TillCollection.Name)]
    public class CashRegisterTests
    {
        /// <summary>
        /// The register editor needs a name; the Lite storage keeps its one register, so saving a
        /// second one is refused with a notification and nothing is stored (the module itself
        /// loads only beside the Pro storage, Brinevex.Networking).
        /// </summary>
        [Fact]
        public void RegisterNeedsANameAndLiteStorageRefusesASecondRegister()
        {
            using (var till = new Till())
            {
                string notification = null;
                System.Action<Notification> listener = x => notification = x.Message;
                EventAggregator.Instance.GetEvent<NotificationEvent>().Subscribe(listener);

                var editor = new CashRegisterViewModel { CashRegister = new CashRegister() };
                Assert.False(editor.IsValid);

                editor.Name = "Terrace";
                Assert.True(editor.IsValid);
                Assert.False(editor.Save());

                EventAggregator.Instance.GetEvent<NotificationEvent>().Unsubscribe(listener);
                Assert.Equal("Operation not supported", notification);
                Assert.DoesNotContain(new CashRegisterService(till.Db.File).GetCashRegisters(), x => x.Name == "Terrace");
            }
        }
    }
}
