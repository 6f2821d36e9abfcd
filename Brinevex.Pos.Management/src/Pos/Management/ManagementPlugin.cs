/*
 * Puts the management entry in the top flyout region. Its command carries an authorization payload
 * built from the "Management" security key, and it publishes a view request for the module's
 * Default.xaml view. The icon is parsed once per type, while the guided-tour item is built on
 * first read. Initialize runs the command at once, and IsExecuted is false only on a first run.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Wpf.Toolkit.Controls;
using System.Windows.Media;

namespace Brinevex.Pos.Management
{
    [Plugin]
    [Modularity.Infrastructure.Region("FlyoutTop")]
    public class ManagementPlugin : Pos.Core.IPresentationPlugin
    {
        public ManagementPlugin()
        {
            // The payload reads SecurityKey, which is a constant "Management", so its value is
            // ready even though the constructor has not finished.
            this.InitializeCommand = new RelayCommand(x => this.OnInitialize(), null,
                new AuthorizationPayload(this.SecurityKey, false, true));

            // _name is static but set by each constructor, so every new plugin overwrites it with
            // the translation current at that moment.
            _name = TranslationService.GetTranslation("Management");
        }

        static ManagementPlugin()
        {
            // Parsed once for the type and frozen, so the shared Geometry is read-only and can be
            // used from any thread.
            _icon = Geometry.Parse("M23.27 19.743l-11.946-11.945c-.557-.557-.842-1.331-.783-2.115.115-1.485-.395-3.009-1.529-4.146-1.03-1.028-2.376-1.537-3.723-1.537-.507 0-1.015.072-1.505.216l3.17 3.17c.344 1.589-1.959 3.918-3.567 3.567l-3.169-3.17c-.145.492-.218 1-.218 1.509 0 1.347.51 2.691 1.538 3.721 1.135 1.136 2.66 1.646 4.146 1.53.783-.06 1.557.226 2.113.783l11.946 11.944c.468.468 1.103.73 1.763.73 1.368 0 2.494-1.108 2.494-2.494 0-.638-.244-1.276-.73-1.763zm-1.77 2.757c-.553 0-1-.448-1-1s.447-1 1-1 1 .448 1 1-.447 1-1 1zm-7.935-15.289l5.327-5.318c.584-.584 1.348-.877 2.113-.877.764 0 1.529.292 2.113.877.589.587.882 1.357.882 2.125 0 .764-.291 1.528-.873 2.11l-5.326 5.318-1.039-1.039 5.067-5.059c.169-.168.167-.441-.001-.609-.169-.169-.441-.17-.61-.001l-5.068 5.058-.89-.89 5.067-5.059c.169-.169.168-.441 0-.611-.169-.168-.443-.17-.611 0l-5.067 5.058-1.084-1.083zm-3.53 9.18l-5.227 5.185c-.227.229-.423.488-.574.774l-.301.58-2.1 1.07-.833-.834 1.025-2.146.58-.302c.286-.15.561-.329.79-.558l5.227-5.185 1.413 1.416z");
            _icon.Freeze();
        }

        private static Geometry _icon;
        RelayCommand InitializeCommand;
        private static string _name;
        private GuidedTourItem _guideItem;

        private void OnInitialize()
        {
            // Navigation goes through the event aggregator: the handler of ViewRequestEvent loads
            // the pack URI given in the payload.
            EventAggregator.Instance.GetEvent<ViewRequestEvent>()
                .Publish(new ViewRequestPayload(@"/Brinevex.Pos.Management;component/Views/Default.xaml"));
        }

        public Geometry Icon
        {
            get
            {
                return _icon;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public string SecurityKey
        {
            get
            {
                return "Management";
            }
        }

        public GuidedTourItem GuidedTourItem
        {
            get
            {
                // Built on first read and then cached, so the title and content keep the
                // translations from that first call.
                if (_guideItem == null)
                {
                    _guideItem = new GuidedTourItem
                    {
                        Title = TranslationService.GetTranslation("Management.Guide.Title"),
                        Content = TranslationService.GetTranslation("Management.Guide.Content"),
                        Placement = GuidedTourItem.ItemPlacement.Right
                    };
                }

                return _guideItem;
            }
        }

        public string Context
        {
            get
            {
                return "MANAGEMENT_MENU";
            }
        }

        /// <summary>
        /// There is no setter or initializer, so RunAfter is always null.
        /// </summary>
        public string RunAfter { get; }

        public bool IsExecuted
        {
            get
            {
                // Negates Session.IsFirstRun: false during a first run and true otherwise.
                return !Pos.Core.Session.IsFirstRun;
            }
        }

        public bool IsVisible => true;

        public void Initialize()
        {
            // The null parameter is harmless because the command's lambda ignores its argument and
            // just calls OnInitialize.
            this.InitializeCommand.Execute(null);
        }
    }
}
