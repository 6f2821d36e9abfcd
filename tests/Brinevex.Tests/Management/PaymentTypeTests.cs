using System.Linq;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Management.PaymentTypes.ViewModels;
using Brinevex.Tests.Storage;
using Xunit;

namespace Brinevex.Tests.Management
{
    [Collection(TillCollection.Name)]
    public class PaymentTypeTests
    {
        [Fact]
        public void PaymentTypeIsSavedAndListedAndABlankNameIsRefused()
        {
            using (var till = new Till())
            {
                var editor = new PaymentTypeViewModel { PaymentType = new PaymentType() };
                editor.Name = " ";
                Assert.False(editor.IsValid);

                editor.Name = "Voucher";
                editor.MarkAsPaid = false;
                Assert.True(editor.IsValid);
                Assert.True(editor.Save(false));

                var saved = new PaymentTypesViewModel().Items.Single(x => x.Name == "Voucher");
                Assert.NotNull(saved.Id);
                Assert.True(saved.IsCustomerRequired);
                Assert.False(saved.IsChangeAllowed);
            }
        }
    }
}
