using System.Linq;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Users.ViewModels;
using Brinevex.Storage.Local.Services;
using Brinevex.Tests.Storage;
using Xunit;

namespace Brinevex.Tests.Management
{
    [Collection(TillCollection.Name)]
    public class UserTests
    {
        /// <summary>
        /// A user saved as the user editor saves it is listed (disabled users only while they are
        /// shown), and a user may edit or delete only users up to the user's own access level.
        /// </summary>
        [Fact]
        public void SavedUserIsListedAndAUserWithAHigherLevelCannotBeEditedByALowerOne()
        {
            using (var till = new Till())
            {
                var ann = new User { FirstName = "Ann", Password = "4321", AccessLevel = 2, IsEnabled = false };
                UserFacade.Instance.Save(ann);

                var users = new UsersViewModel();
                Assert.Contains(users.Items, x => x.FirstName == "Ann");
                users.ShowDisabledUsers = false;
                Assert.DoesNotContain(users.Items, x => x.FirstName == "Ann");

                users.SelectedItem = users.Items.Single(x => x.FirstName == "Admin");
                Assert.True(users.Delete.CanExecute(null));

                Session.Set(new UserService(till.Db.File).GetUserById(ann.Id));
                Assert.False(users.Delete.CanExecute(null));
            }
        }

        /// <summary>
        /// The user editor refuses a new user whose email another user already has.
        /// </summary>
        [Fact]
        public void NewUserWithTheEmailOfAnotherUserIsNotSaved()
        {
            using (var till = new Till())
            {
                UserFacade.Instance.Save(new User { FirstName = "Ann", Password = "4321", AccessLevel = 2, Email = "ann@shop.example" });

                var editor = new UserViewModel { User = new User { FirstName = "Bob", AccessLevel = 2, Email = "ann@shop.example" }, Password = "8765", PasswordConfirmation = "8765" };
                Assert.Null(editor.Save());
                Assert.Single(new UserService(till.Db.File).GetUsers(), x => x.Email == "ann@shop.example");
            }
        }

        /// <summary>
        /// The level the security screen sets on a key decides who holds it.
        /// </summary>
        [Fact]
        public void SecurityKeyLevelIsSavedAndDecidesWhoHoldsTheKey()
        {
            using (var till = new Till())
            {
                var clerk = new User { FirstName = "Clerk", Password = "5555", AccessLevel = 2 };
                UserFacade.Instance.Save(clerk);

                UserFacade.Instance.SetSecurityLevel(new SecurityKey("Management.Users", 5));

                Assert.Equal(5, new UserService(till.Db.File).GetSecurityKeys().Single(x => x.Name == "Management.Users").Level);
                Assert.False(UserFacade.Instance.IsAuthorized(clerk, "Management.Users"));
                Assert.True(UserFacade.Instance.IsAuthorized(till.User, "Management.Users"));
                Assert.Contains(SecurityKeyProvider.Keys, x => x.Name == "Management");
            }
        }
    }
}
