using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Email.Services;
using Brinevex.Pos.Facade.Services;

namespace Brinevex.Pos.Email
{
    /// <summary>
    /// The e-mail module: registers the service that sends through the account of its settings.
    /// </summary>
    [Module(Name = "Brinevex.Pos.Email")]
    [LocalizedAssemblyLocation(@"Modules\Brinevex.Pos.Email\Lang")]
    public class EmailModule : LocalizedModule
    {
        public override void Initialize()
        {
            BrinevexContainer.Register<IEmailService>(new EmailService());
        }
    }
}
