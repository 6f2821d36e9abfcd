/*
 * Drives authorization and void through the Till helper in the shared till collection. In the
 * first test, a cashier whose level is below the key's level is refused on their own. A wrong
 * password then leaves an error message and yields a refused result only after Cancel, while the
 * password "admin" authorizes the user Admin and leaves the cashier signed in. The second test
 * checks that a void run after a refund authorization is recorded under the cashier.
 */
using System.Collections.Generic;
using System.Linq;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Xunit;

namespace Brinevex.Tests.Storage
{
    [Collection(TillCollection.Name)]
    public class AuthorizationTests
    {
        [Fact]
        public void CashierWithoutTheKeyIsAuthorizedByAManagersPasswordAndNotByAWrongOne()
        {
            using (var till = new Till())
            {
                // The key needs level 5 and the cashier has level 1, so the cashier alone is not
                // authorized.
                UserFacade.Instance.SetSecurityLevel(new SecurityKey { Name = "Discount", Level = 5 });
                var cashier = new User { FirstName = "Cashier", Password = "1111", AccessLevel = 1, IsEnabled = true };
                BrinevexContainer.Resolve<IUserService>().Save(cashier);
                Session.Set(cashier);
                Assert.False(UserFacade.Instance.IsAuthorized("Discount"));

                // The result list stays empty while the workflow waits on its page; an entry
                // appears only once the workflow ends.
                var refused = till.Authorize("Discount", "wrong");
                Assert.Empty(refused);
                Assert.Equal(TranslationService.GetTranslation("Login.Error"), till.Executor.Current.GetVariable<string>("ErrorMessage"));
                // Cancelling ends the waiting workflow, which then adds a single refused result
                // and sets no authorized user.
                till.Executor.CurrentTask.ChooseTransition("Cancel");
                Assert.False(refused.Single().IsAuthorized);
                Assert.Null(Session.Get<User>(Constants.AUTHORIZED_USER));

                var authorized = till.Authorize("Discount", "admin").Single();

                Assert.True(authorized.IsAuthorized);
                Assert.Equal("Admin", authorized.User.FirstName);
                // The signed-in user stays the cashier, and a null Current shows that no workflow
                // is left running.
                Assert.Same(cashier, Session.Get<User>());
                Assert.Null(till.Executor.Current);
            }
        }

        [Fact]
        public void VoidAfterAnAuthorizationForAnotherActionIsCreditedToTheSignedInCashier()
        {
            using (var till = new Till())
            {
                var cashier = new User { FirstName = "Cashier", Password = "1111", AccessLevel = 1, IsEnabled = true };
                BrinevexContainer.Resolve<IUserService>().Save(cashier);
                Session.Set(cashier);
                var order = till.NewOrder();
                till.Add(order, till.Product("Cola", 2.4m, 20), 1);
                till.SaveOrder(order);

                // A manager authorizes a refund that is then not taken.
                Assert.True(till.Authorize(Constants.SECURITY_KEY_REFUND, "admin").Single().IsAuthorized);
                // A clone is passed so the voided item list is separate from the order's own item.
                till.Run("Brinevex.Pos.Void", ("Order", order), ("Items", new List<OrderItem> { (OrderItem)order[0].Clone() }));
                till.SaveOrder(order);

                // VoidedByName holds the cashier's name, not that of the manager who authorized
                // the refund.
                Assert.Equal(new object[] { "Cola", cashier.FullName }, till.Query("SELECT ProductName, VoidedByName FROM PosVoid").Single());
            }
        }
    }
}
