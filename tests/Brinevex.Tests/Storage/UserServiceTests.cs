/*
 * Exercises the user service on temporary databases. One test builds a one-step login workflow
 * from XML, runs ValidateLogin with a wrong and then the right password, and reads the session
 * user. The other saves a disabled user, then checks that a second user with a taken password is
 * refused, that the disabled user cannot authenticate, and the highest access level.
 */
using System.Xml;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Exceptions;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Storage.Local.Services;
using Brinevex.Workflow;
using Xunit;

namespace Brinevex.Tests.Storage
{
    public class UserServiceTests
    {
        /// <summary>
        /// Runs the login task (ValidateLogin) with the password; true when it went forward.
        /// </summary>
        private static bool LogIn(string password)
        {
            var document = new XmlDocument();
            // Start leads to ValidateLogin, whose Forward reaches End and Revert reaches Abort, so
            // the completion's Cancel flag tells the two outcomes apart.
            document.LoadXml("<Workflow><Name>Storage.Login</Name><Tasks>" +
                "<StartTask id=\"00000000-0000-0000-0000-000000000001\" name=\"Start\"><Transitions><DefaultTransition id=\"00000000-0000-0000-0000-000000000011\" name=\"Start\"><Target>00000000-0000-0000-0000-000000000002</Target></DefaultTransition></Transitions></StartTask>" +
                "<ExternalTask id=\"00000000-0000-0000-0000-000000000002\" name=\"Login\"><AssemblyName>Brinevex.Pos.Common.dll</AssemblyName><ClassName>Brinevex.Pos.Common.Tasks.ValidateLogin</ClassName><Transitions>" +
                "<Forward id=\"00000000-0000-0000-0000-000000000012\" name=\"Forward\"><Target>00000000-0000-0000-0000-000000000003</Target></Forward>" +
                "<Revert id=\"00000000-0000-0000-0000-000000000013\" name=\"Revert\"><Target>00000000-0000-0000-0000-000000000004</Target></Revert></Transitions><Variables /></ExternalTask>" +
                "<EndTask id=\"00000000-0000-0000-0000-000000000003\" name=\"End\" /><AbortTask id=\"00000000-0000-0000-0000-000000000004\" name=\"Abort\" /></Tasks><Variables /></Workflow>");
            WorkflowManager.Add("Storage.Login", document);

            var context = WorkflowManager.GetInstance("Storage.Login");
            var forward = false;
            // Stays false if Completed is never raised during Run.
            context.Completed += (s, e) => forward = !e.Cancel;
            context.SetVariable("Password", password);
            context.Run();

            return forward;
        }

        [Fact]
        public void LoginPassesWithThePasswordAndIsRefusedWithAnother()
        {
            using (var db = new LiteDatabase())
            {
                // Goes into the process-wide container, since LogIn hands the task nothing but the
                // password.
                BrinevexContainer.Register<IUserService>(new UserService(db.File));

                Assert.False(LogIn("wrong"));
                Assert.True(LogIn("admin"));
                // The successful login left its user in Session.
                Assert.Equal("Admin", Session.Get<User>().FirstName);
            }
        }

        [Fact]
        public void TwoUsersCannotShareAPasswordAndADisabledUserCannotLogIn()
        {
            using (var db = new LiteDatabase())
            {
                var service = new UserService(db.File);
                var user = new User { FirstName = "Ann", Password = "1234", AccessLevel = 1, IsEnabled = false };
                service.Save(user);

                // Fails because a user already in the fresh database has the password admin, the
                // one the first test logs in with.
                Assert.Throws<InvalidPasswordException>(() => service.Save(new User { FirstName = "Bob", Password = "admin" }));
                // Ann's password matches, but IsEnabled is false, so no user comes back.
                Assert.Null(service.Authenticate(null, "1234"));
                // Ann's level 1 is below 9, so the maximum comes from a user already in the fresh
                // database.
                Assert.Equal(9, service.GetMaxAccessLevel());
            }
        }
    }
}
