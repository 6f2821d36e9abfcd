/*
 * Guards the version change marked 1.23 when custom templates exist. Initialize looks for
 * Receipt.frx or Invoice.frx under Templates/user in the root directory. If either file exists, it
 * shows a warning dialog and reports the answer through Validated; otherwise it reports success at
 * once.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Attributes;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Presentation;
using Brinevex.Pos.Print.Views.Dialogs;
using System;
using System.IO;
using System.Linq;

namespace Brinevex.Pos.Print.VersionValidators
{
    [VersionChange("1.23")]
    public class CustomTemplatesVersionChangeValidator : IVersionChangePlugin
    {
        public event EventHandler<VersionValidatedEventArgs> Validated;

        private static readonly string[] FILES = new[] { "Receipt.frx", "Invoice.frx" };

        public void Initialize()
        {
            if (CustomTemplatesExists())
            {
                var dialog = new CustomTemplatesWarningValidator();

                // A dialog closed without a result counts as false.
                var result = BrinevexContainer.Resolve<IDialogService>().ShowDialog(dialog).GetValueOrDefault();

                Validated?.Invoke(this, new VersionValidatedEventArgs(result));
            }
            else
            {
                Validated?.Invoke(this, new VersionValidatedEventArgs(true));
            }
        }

        private bool CustomTemplatesExists()
        {
            var dir = Path.Combine(ApplicationData.Instance.RootDirectory, "Templates", "user");

            return FILES.Any(x => File.Exists(Path.Combine(dir, x)));
        }
    }
}
