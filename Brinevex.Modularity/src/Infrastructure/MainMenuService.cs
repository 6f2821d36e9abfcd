/*
 * Builds main menu entries from module metadata. As the module manager validates each catalog
 * item, its MainMenu attributes become MenuInfo records, and AppendItems later turns those records
 * into WPF menu items placed under dotted parent paths. Clicking an item calls the recorded method
 * on a loaded module of the declaring type, or on an instance created through the manager.
 * MenuCreated fires for every item built, parents included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;

namespace Brinevex.Modularity.Infrastructure
{
    public class MainMenuService
    {
        private IModuleManager moduleManager;

        public event EventHandler<MenuInfoEventArgs> MenuCreated;

        public MainMenuService(IModuleManager moduleManager)
        {
            this.moduleManager = moduleManager;

            // Menus are collected only for items validated after this subscription, so the service
            // must exist before the manager validates its catalog.
            moduleManager.ModuleValidated += OnModuleValidated;
        }

        private readonly List<MenuInfo> menus = new List<MenuInfo>();
        private Dictionary<string, MenuItem> menuItemsDictionary = new Dictionary<string, MenuItem>();

        private void OnModuleValidated(object sender, ModuleEventArgs e)
        {
            DiscoverAndRegisterMenus(e.CatalogItem);
        }

        private void DiscoverAndRegisterMenus(CatalogItem catalogItem)
        {
            // A class-level attribute takes precedence: the type yields one menu bound to its
            // public Initialize method, and method-level attributes are not read.
            var menuAttribute = catalogItem.Type.GetCustomAttributes(typeof(MainMenuAttribute), true).FirstOrDefault() as MainMenuAttribute;

            if (menuAttribute != null)
            {
                var menu = CreateAndRegisterMenuInfo(menuAttribute);

                menu.MethodInfo = catalogItem.Type.GetMethod("Initialize");
            }
            else
            {
                // Without a class attribute, only module types are scanned, and each public
                // instance method declared on the type itself that carries the attribute becomes
                // its own menu.
                if (catalogItem.IsModule)
                {
                    var methods = catalogItem.Type
                        .GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance)
                        .Where(m => m.GetCustomAttributes(typeof(MainMenuAttribute), true).Any());

                    foreach (var method in methods)
                    {
                        menuAttribute = method.GetCustomAttributes(typeof(MainMenuAttribute), true).First() as MainMenuAttribute;

                        var menu = CreateAndRegisterMenuInfo(menuAttribute);

                        menu.MethodInfo = method;
                    }
                }
            }
        }

        private MenuInfo CreateAndRegisterMenuInfo(MainMenuAttribute menuAttribute)
        {
            // Only display fields are copied; the caller sets MethodInfo, and Arguments stays
            // null, so the target method is invoked with no arguments.
            var result = new MenuInfo()
            {
                Parent = menuAttribute.Parent,
                Header = menuAttribute.Header,
                StartNewGroup = menuAttribute.StartNewGroup,
                ShortcutKey = menuAttribute.ShortcutKey
            };

            RegisterMenu(result);

            return result;
        }

        public void RegisterMenu(MenuInfo menuInfo)
        {
            menus.Add(menuInfo);
        }

        /// <summary>
        /// Returns only newly created top-level items for the caller to add, while children of
        /// existing top-level items are attached in place. Menus with no Parent are skipped.
        /// </summary>
        public IEnumerable<MenuItem> AppendItems(Menu mainMenu)
        {
            var items = new List<MenuItem>();

            var dictionary = new Dictionary<string, MenuItem>();

            // Existing top-level items are keyed by header text; a non-MenuItem entry makes the
            // cast throw, and two equal headers make Dictionary.Add throw.
            foreach (MenuItem item in mainMenu.Items.Cast<MenuItem>())
            {
                dictionary.Add(item.Header.ToString(), item);
            }

            foreach (var menu in menus)
            {
                if (!string.IsNullOrEmpty(menu.Parent))
                {
                    var parentsStr = menu.Parent.Split('.');
                    var path = string.Empty;

                    MenuItem current = null;

                    // Each prefix of the dotted path is looked up or created: Parent "File.Export"
                    // visits "File" then "File.Export", so with File already present a new Export
                    // node is nested under File.
                    for (int i = 0; i < parentsStr.Length; i++)
                    {
                        path += (i > 0 ? "." + parentsStr[i] : parentsStr[i]);

                        if (!dictionary.ContainsKey(path))
                        {
                            var parent = CreateParent(path);

                            dictionary.Add(path, parent);

                            if (current != null)
                            {
                                current.Items.Add(parent);
                            }

                            // A node created at the first segment has no parent here, so it goes
                            // to the returned list.
                            if (i == 0)
                            {
                                items.Add(parent);
                            }

                            current = parent;
                        }
                        else
                        {
                            current = dictionary[path];
                        }
                    }

                    var item = CreateMenuItem(menu);

                    if (menu.StartNewGroup)
                    {
                        current.Items.Add(new Separator());
                    }

                    current.Items.Add(item);
                }
            }

            return items;
        }

        protected virtual MenuItem CreateParent(string fullPath)
        {
            var result = new MenuItem()
            {
                Header = fullPath.IndexOf(".") > 0 ? fullPath.Substring(fullPath.LastIndexOf(".") + 1) : fullPath,                
            };

            // Parent nodes raise MenuCreated with a null MenuInfo, which lets handlers tell them
            // from command items.
            RaiseMenuCreatedEvent(result, null);

            return result;
        }

        private void RaiseMenuCreatedEvent(MenuItem menuItem, MenuInfo menuInfo)
        {
            if (MenuCreated != null)
            {
                MenuCreated(this, new MenuInfoEventArgs()
                {
                    MenuInfo = menuInfo,
                    MenuItem = menuItem
                });
            }
        }

        protected virtual MenuItem CreateMenuItem(MenuInfo menuInfo)
        {
            MenuItem result = new MenuItem()
            {
                Header = menuInfo.Header                
            };

            if (MenuCreated != null)
            {
                MenuCreated(this, new MenuInfoEventArgs()
                {
                    MenuInfo = menuInfo,
                    MenuItem = result
                });
            }

            // The target is resolved at click time: a loaded module whose exact runtime type is
            // the method's declaring type, else an instance built from the first catalog item of
            // that type, where First throws if none matches.
            result.Click += delegate
            {
                IPluggable module = moduleManager.Modules.Where(x => x.GetType() == menuInfo.MethodInfo.DeclaringType).FirstOrDefault();

                if (module == null)
                {
                    var catalogItem = moduleManager.Catalog.Items.Where(x => x.Type == menuInfo.MethodInfo.DeclaringType).First();

                    module = moduleManager.CreateInstance<IPluggable>(catalogItem);
                }

                menuInfo.MethodInfo.Invoke(module, menuInfo.Arguments);
            };

            return result;
        }
    }

    public class MenuInfo
    {
        public string Parent { get; set; }

        public string Header { get; set; }

        public object[] Arguments { get; set; }

        public MethodInfo MethodInfo { get; set; }

        public bool StartNewGroup { get; set; }

        public string ShortcutKey { get; set; }

        public override string ToString()
        {
            return $"{Parent}.{Header}";
        }
    }

    public class MenuInfoEventArgs : EventArgs
    {
        public MenuInfo MenuInfo { get; set; }

        public MenuItem MenuItem { get; set; }
    }
}
