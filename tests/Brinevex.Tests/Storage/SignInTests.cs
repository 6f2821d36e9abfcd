/*
 * Runs sign-in as a ValidateLogin then LoadOrder chain: a wrong password cancels the run with the
 * translated login error and leaves no session user, and the right one opens order 1 for the
 * signed-in user.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Xunit;

namespace Brinevex.Tests.Storage
{
    [Collection(TillCollection.Name)]
    public class SignInTests
    {
        [Fact]
        public void SignInOpensANewOrderOfTheUserWithTheNextNumberAndAWrongPasswordSetsTheError()
        {
            using (var till = new Till())
            {
                // Till's constructor already signs user 1 in; clearing the session here lets the
                // null check after the refused attempt show that the wrong password set no user.
                Session.Clear();
                Till.Chain("Storage.SignIn", "ValidateLogin", "LoadOrder");

                var refused = till.Run("Storage.SignIn", ("Password", "wrong"), ("OrderNumber", null));

                Assert.True(refused.IsCanceled);
                Assert.Equal(TranslationService.GetTranslation("Login.Error"), refused.GetVariable<string>("ErrorMessage"));
                Assert.Null(Session.Get<User>());

                var signedIn = till.Run("Storage.SignIn", ("Password", "admin"), ("OrderNumber", null));
                var order = signedIn.GetVariable<Order>("Order");

                Assert.False(signedIn.IsCanceled);
                Assert.Null(signedIn.GetVariable<string>("ErrorMessage"));
                Assert.Equal(("1", till.User.Id, till.User.FirstName), (order.OrderNumber, order.User.Id, order.User.FirstName));
                // The next order opened after the sign-in gets the following number, 2.
                Assert.Equal("2", till.NewOrder().OrderNumber);
            }
        }
    }
}
