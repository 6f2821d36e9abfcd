/*
 * Builds the installer's module list by scanning the Modules folder beside the running executable
 * on a background worker. Each subfolder becomes an ApplicationModule, taken from its manifest or,
 * failing that, from a built-in table keyed by folder name, and the result is exposed as Items.
 * Selection flows through each module's IsSelected into SelectedModules and SelectedModulesCount,
 * which Uninstall uses to delete folders through Remove. GetAvailableUpdates asks the configured
 * update source about every loaded module and tags each with its Update. SelectedModules and
 * GetAvailableUpdates read _items directly, so before the first load finishes they see no modules.
 */
using Brinevex.Common.Text;
using Brinevex.Installer.Models;
using Brinevex.Installer.Updates;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Brinevex.Installer.ViewModels
{
    public class MainViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<ApplicationModule> _items;
        private bool _isBusy;
        /// <summary>
        /// Default icon path string given to manifest-loaded modules whose manifest supplies no
        /// Icon.
        /// </summary>
        private const string DEFAULT_ICON_SVG = "M2.479 18c.978 0 1.309-.524 1.708-.922.813-.816 1.813-.469 1.813.847v6.075h6.075c1.315 0 1.663-1 .847-1.813-.398-.399-.922-.73-.922-1.708 0-1.087 1.108-2.479 3-2.479s3 1.392 3 2.479c0 .978-.524 1.309-.922 1.708-.816.813-.469 1.813.847 1.813h6.075v-6.075c0-1.315-1-1.663-1.813-.847-.399.398-.73.922-1.708.922-1.087 0-2.479-1.108-2.479-3s1.392-3 2.479-3c.978 0 1.309.524 1.708.922.813.816 1.813.469 1.813-.847v-6.075h-6.075c-1.315 0-1.663-1-.847-1.813.398-.399.922-.73.922-1.708 0-1.087-1.108-2.479-3-2.479s-3 1.392-3 2.479c0 .978.524 1.309.922 1.708.816.813.469 1.813-.847 1.813h-6.075v6.075c0 1.315-1 1.663-1.813.847-.399-.398-.73-.922-1.708-.922-1.087 0-2.479 1.108-2.479 3s1.392 3 2.479 3z";
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Loads lazily: a read while _items is null starts LoadInstalledModules and returns that
        /// null. The list arrives later through the setter, whose change notification lets bindings
        /// pick it up.
        /// </summary>
        public ObservableCollection<ApplicationModule> Items
        {
            get
            {
                if (_items == null)
                {
                    LoadInstalledModules();
                }

                return _items;

            }
            set
            {
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// Scans on a BackgroundWorker so the caller's thread is not blocked, and IsBusy stays true
        /// until the completion handler runs. Only the immediate subfolders of Modules beside the
        /// entry assembly count, and a missing Modules folder yields an empty list rather than an
        /// error.
        /// </summary>
        private void LoadInstalledModules()
        {
            IsBusy = true;

            using (var _worker = new BackgroundWorker())
            {
                _worker.DoWork += (sender, e) =>
                {
                    var rootDirectory = new FileInfo(Assembly.GetEntryAssembly().Location).Directory.FullName;

                    var root = Path.Combine(rootDirectory, "Modules");

                    var localModules = new List<ApplicationModule>();

                    if (Directory.Exists(root))
                    {
                        foreach (var plugin in Directory.GetDirectories(root, "*", SearchOption.TopDirectoryOnly))
                        {
                            var module = GetModuleFrom(plugin);

                            // Subfolders that GetModuleFrom does not recognise come back null and
                            // are left out of the list.
                            if (module != null)
                            {
                                localModules.Add(module);
                            }
                        }
                    }

                    e.Result = localModules;
                };

                // BackgroundWorker raises this on the synchronization context captured by
                // RunWorkerAsync, so when the load starts from the UI thread, IsBusy and Items
                // change there.
                _worker.RunWorkerCompleted += (sender, e) =>
                {
                    IsBusy = false;

                    Items = new ObservableCollection<ApplicationModule>((List<ApplicationModule>)e.Result);
                };

                _worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// A manifest named after the folder wins. Otherwise the folder's exact name is matched
        /// against a fixed list of known modules, and any other name gives null. For known modules
        /// the version comes from the folder's own dll, e.g. a Modules\Brinevex.Pos.Logo folder
        /// reads Brinevex.Pos.Logo.dll. A missing dll leaves Version null.
        /// </summary>
        private ApplicationModule GetModuleFrom(string directory)
        {
            var info = new DirectoryInfo(directory);

            var module = TryLoadModuleFromManifest(info);

            if (module != null)
            {
                return module;
            }

            // The parent is the Modules folder, used to place the Notes dependencies as siblings
            // of the Notes folder.
            var parent = info.Parent;

            switch (info.Name)
            {
                case "Brinevex.Pos.Print.Stations":
                    return new ApplicationModule
                    {
                        Name = "Print stations",
                        Path = directory,
                        Url = "https://www.posvendor.example/en/features/print-stations",
                        Description = "Print stations gives you the ability to print different products to different kitchen or order printers.",
                        Icon = "M24 11v12h-24v-12h4v-10h10.328c1.538 0 5.672 4.852 5.672 6.031v3.969h4zm-6-3.396c0-1.338-2.281-1.494-3.25-1.229.453-.813.305-3.375-1.082-3.375h-7.668v13h12v-8.396zm-2 5.396h-8v-1h8v1zm0-3h-8v1h8v-1zm0-2h-8v1h8v-1z",
                        Version = GetVersionFor(Path.Combine(info.FullName, $"{info.Name}.dll"))
                    };
                // Notes also lists two sibling folders as Dependencies, so Remove deletes them
                // together with it.
                case "Brinevex.Pos.Notes":
                    return new ApplicationModule
                    {
                        Name = "Notes",
                        Path = directory,
                        Url = "https://www.posvendor.example/en/features/notes",
                        Description = "Notes plugin allows you to add notes to receipt immediately after sale is done.",
                        Icon = "M22 13v-13h-20v24h8.409c4.857 0 3.335-8 3.335-8 3.009.745 8.256.419 8.256-3zm-4-7h-12v-1h12v1zm0 3h-12v-1h12v1zm0 3h-12v-1h12v1zm-2.091 6.223c2.047.478 4.805-.279 6.091-1.179-1.494 1.998-5.23 5.708-7.432 6.881 1.156-1.168 1.563-4.234 1.341-5.702z",
                        Dependencies = new List<string>()
                        {
                            Path.Combine(parent.FullName, "Brinevex.Pos.Notes.Networking"),
                            Path.Combine(parent.FullName, "Brinevex.Pos.Notes.Local"),
                        },
                        Version = GetVersionFor(Path.Combine(info.FullName, $"{info.Name}.dll"))
                    };
                case "Brinevex.Pos.NamedOrder":
                    return new ApplicationModule
                    {
                        Name = "Named order",
                        Path = directory,
                        Url = "https://www.posvendor.example/en/features/named-order",
                        Description = "Named order plugin gives you the ability to assign a custom name to any open order.",
                        Icon = "M 19,40.016846 19,27.033692 14.15998,24.581068 C 5.7586078,20.323771 0,11.904157 0,3.877876 0,0.14067942 0.12233449,0 3.3721918,0 c 3.1223097,0 3.4171157,0.27787791 3.978446,3.75 0.7987436,4.9406481 4.6773652,10.486154 9.3570542,13.378361 3.129489,1.93413 5.615657,2.427091 14.54898,2.88479 l 10.774498,0.552031 10.965958,10.931955 10.965958,10.931955 -2.68853,2.806221 -2.68853,2.806221 L 50.793013,40.294227 43,32.54692 43,42.77346 43,53 31,53 19,53 19,40.016846 Z M 25.454545,13.545455 C 22.657741,10.748651 22.252007,6.5129216 24.476671,3.3367695 27.696958,-1.2608343 35.803616,-0.30254008 37.971852,4.9320452 41.365018,13.123873 31.690319,19.781228 25.454545,13.545455 Z",
                        Version = GetVersionFor(Path.Combine(info.FullName, $"{info.Name}.dll"))
                    };
                case "Brinevex.Pos.StockControl":
                    return new ApplicationModule
                    {
                        Name = "Stock control",
                        Path = directory,
                        Url = "https://www.posvendor.example/en/features/stock-control",
                        Description = "Stock control plugin notifies you when some product quantity goes below certain level and provides low stock and reorder products reports.",
                        Icon = "M22 15.055v2.458c0 1.925-4.655 3.487-10 3.487-5.344 0-10-1.562-10-3.487v-2.458c2.418 1.738 7.005 2.256 10 2.256 3.006 0 7.588-.523 10-2.256zm-10-12.055c-5.344 0-10 1.486-10 3.32s4.656 3.32 10 3.32c5.345 0 10-1.486 10-3.32s-4.655-3.32-10-3.32zm0 8.64c-3.006 0-7.588-.523-10-2.256v2.44c0 1.926 4.656 3.487 10 3.487 5.345 0 10-1.562 10-3.487v-2.44c-2.418 1.738-7.005 2.256-10 2.256z",
                        Version = GetVersionFor(Path.Combine(info.FullName, $"{info.Name}.dll"))
                    };
                // Both folder names map to the same entry, but Version still reads the dll named
                // after whichever folder matched.
                case "Brinevex.Pos.EInvoice.Ksa":
                case "Brinevex.Pos.Fatoora":
                    return new ApplicationModule
                    {
                        Name = "Saudi Arabia E-Invoice",
                        Path = directory,
                        Url = "https://www.posvendor.example/en/features/e-invoice-ksa",
                        Description = "In 2021 Zakat, Tax and Customs Authority (ZATCA) enforced a rule for all taxpayers to issue receipts in a form of electronic invoice with QR code as a transaction signature.",
                        Icon = "M11 8h-1v-2h1v1h2v1h-1v1h-1v-1zm2 12v-1h-1v1h1zm-1-15v-1h-2v1h1v1h1v-1zm8-1v6h-1v-1h-4v-5h5zm-1 4v-3h-3v3h3zm-14 2h-1v1h2v-1h-1zm0 3h1v1h1v-3h-1v1h-2v2h1v-1zm5 1v2h1v-2h-1zm4-10h-1v3h1v-3zm0 5v-1h-1v1h1zm3-2h1v-1h-1v1zm-10-1h-1v1h1v-1zm2-2v5h-5v-5h5zm-1 1h-3v3h3v-3zm9 5v1h-1v-1h-2v1h-1v-1h-3v-1h-1v1h-1v1h1v2h1v-1h1v2h1v-2h3v1h-2v1h2v1h1v-3h1v1h1v2h1v-1h1v-1h-1v-1h-1v-1h1v-1h-2zm-11 8h1v-1h-1v1zm-2-3h5v5h-5v-5zm1 4h3v-3h-3v3zm12-3v-1h-1v1h1zm0 1h-1v1h-1v-1h-1v-1h1v-1h-2v-1h-1v2h-1v1h-1v3h1v-1h1v-1h2v2h1v-1h1v1h2v-1h1v-1h-2v-1zm-9-3h1v-1h-1v1zm10 2v1h1v1h1v-3h-1v1h-1zm2 4v-1h-1v1h1zm0-8v-1h-1v1h1zm-2-10h4v4h2v-6h-6v2zm-16 4v-4h4v-2h-6v6h2zm4 16h-4v-4h-2v6h6v-2zm16-4v4h-4v2h6v-6h-2z",
                        Version = GetVersionFor(Path.Combine(info.FullName, $"{info.Name}.dll"))
                    };
                case "Brinevex.Pos.Logo":
                    return new ApplicationModule
                    {
                        Name = "My logo",
                        Path = directory,
                        Url = "https://www.posvendor.example/en/features/logo",
                        Description = "My logo plugin gives you the ability to set custom logo for a login screen.",
                        Icon = "M13 0h11v12h-3.55c-.933 0-1.356.575-1.356 1.109 0 .332.155.672.438.953.294.284.468.388.468.786 0 .47-.534 1.152-1.5 1.152s-1.5-.682-1.5-1.152c0-.397.174-.501.469-.785.282-.281.438-.621.438-.953 0-.534-.424-1.109-1.356-1.109h-3.551v-4.551c0-.535.137-.44.454-.109.245.263.616.659 1.394.659 1.039 0 2.152-1.004 2.152-2.5s-1.113-2.5-2.152-2.5c-.777 0-1.148.396-1.394.659-.317.333-.454.424-.454-.109v-3.55zm-8.45 12c.534 0 .441-.137.108-.454-.262-.245-.658-.616-.658-1.394 0-1.039 1.004-2.152 2.5-2.152s2.5 1.113 2.5 2.152c0 .777-.396 1.148-.658 1.394-.331.315-.427.454.108.454h3.55v-4.55c0-.932.575-1.357 1.109-1.357.332 0 .672.156.953.438.285.296.389.469.786.469.47 0 1.152-.534 1.152-1.5s-.682-1.5-1.152-1.5c-.396 0-.501.173-.785.469-.281.282-.621.438-.953.438-.535 0-1.11-.425-1.11-1.357v-3.55h-12v12h4.55zm7.45 8.45c0-.533-.137-.442-.454-.109-.245.263-.616.659-1.394.659-1.039 0-2.152-1.004-2.152-2.5s1.113-2.5 2.152-2.5c.777 0 1.148.396 1.394.659.317.331.454.425.454-.109v-3.55h-3.55c-.933 0-1.356-.575-1.356-1.109 0-.332.155-.672.438-.953.294-.284.468-.388.468-.786 0-.47-.534-1.152-1.5-1.152s-1.5.682-1.5 1.152c0 .397.174.501.469.785.282.281.438.621.438.953-.001.535-.425 1.11-1.357 1.11h-4.55v11h12v-3.55zm8.45-7.45c-.534 0-.441.137-.108.454.262.245.658.616.658 1.394 0 1.039-1.004 2.152-2.5 2.152s-2.5-1.113-2.5-2.152c0-.777.396-1.148.658-1.394.331-.315.427-.454-.108-.454h-3.55v3.55c0 .932-.575 1.357-1.109 1.357-.332 0-.672-.156-.953-.438-.285-.296-.389-.469-.786-.469-.47 0-1.152.534-1.152 1.5s.682 1.5 1.152 1.5c.396 0 .501-.173.785-.469.281-.282.621-.438.953-.438.534 0 1.109.425 1.109 1.357v3.55h11v-11h-3.549z",
                        Version = GetVersionFor(Path.Combine(info.FullName, $"{info.Name}.dll"))
                    };
                case "Brinevex.Pos.Email.Reporting":
                    return new ApplicationModule
                    {
                        Name = "Email reporting",
                        Path = directory,
                        Url = "https://www.posvendor.example/en/features/email-reporting",
                        Description = "Email reporting plugin gives you the ability to schedule sales reports to be sent to your email.",
                        Icon = "M24 23h-24v-13.275l2-1.455v-7.27h20v7.272l2 1.453v13.275zm-20-10.472v-9.528h16v9.527l-8 5.473-8-5.472zm14-.528h-12v-1h12v1zm0-3v1h-12v-1h12zm-7-1h-5v-3h5v3zm7 0h-6v-1h6v1zm0-2h-6v-1h6v1z",
                        Version = GetVersionFor(Path.Combine(info.FullName, $"{info.Name}.dll"))
                    };
                // A folder with an unknown name and no valid manifest is not listed at all.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reads the folder's manifest into an ApplicationModule, then sets Path to the folder's
        /// full path and fills in a missing Icon. Any exception while reading is printed to the
        /// console and treated as no manifest, so GetModuleFrom falls back to its built-in list.
        /// </summary>
        private ApplicationModule TryLoadModuleFromManifest(DirectoryInfo directory)
        {
            var manifestFile = GetDirectoryNamedFile(directory, ".manifest");

            if (File.Exists(manifestFile))
            {
                try
                {
                    var module = Serializer.FromFile<ApplicationModule>(manifestFile);

                    var fileVersion = GetVersionFor(GetDirectoryNamedFile(directory, ".dll"));

                    module.Path = directory.FullName;
                    module.Icon = module.Icon ?? DEFAULT_ICON_SVG;

                    if (fileVersion != null && fileVersion != module.Version)
                    {
                        if (!string.IsNullOrEmpty(module.Version))
                        {
                            module.Version = $"{module.Version} ({fileVersion})";
                        }
                        else
                        {
                            module.Version = fileVersion;
                        }
                    }

                    // A manifest without a Name, or with no Version from either source, is
                    // rejected, so the folder falls through to the name table.
                    if (!string.IsNullOrEmpty(module?.Name) && !string.IsNullOrEmpty(module?.Version))
                    {
                        return module;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the path of a file named after the folder itself: folder Modules\X with ".dll"
        /// gives Modules\X\X.dll.
        /// </summary>
        private static string GetDirectoryNamedFile(DirectoryInfo directory, string extension)
        {
            return Path.Combine(directory.FullName, $"{directory.Name}{extension}");
        }

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns the file's ProductVersion. It gives null if the file is missing or has no
        /// product version, and "0.0", the text of an empty Version, if reading the version info
        /// throws.
        /// </summary>
        private string GetVersionFor(string fileName)
        {
            if (File.Exists(fileName))
            {
                try
                {
                    var info = FileVersionInfo.GetVersionInfo(fileName);

                    if (!string.IsNullOrEmpty(info?.ProductVersion))
                    {
                        return info.ProductVersion;
                    }
                }
                catch
                {
                    return new Version().ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// SelectedModules is a deferred query over the list, and Remove takes entries out of
        /// Items, so the selection is copied to a list first; enumerating it live while removing
        /// would throw. A failure part-way leaves the earlier modules already deleted and gone from
        /// the list, and only the message box reports it. The two notifications run in both cases
        /// so that views bound to the selection refresh.
        /// </summary>
        internal void Uninstall()
        {
            var items = SelectedModules.ToList();

            try
            {
                Remove(items);

                MessageBox.Show("Selected plugins uninstalled successfully.", "Uninstall complete", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error occurred while trying to uninstall a plugin.\n\nSystem message: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            OnPropertyChanged(nameof(SelectedModules));
            OnPropertyChanged(nameof(this.SelectedModulesCount));
        }

        /// <summary>
        /// Deletes each module's folder and its dependencies' folders.
        /// </summary>
        internal void Remove(IEnumerable<ApplicationModule> items)
        {
            foreach (var item in items)
            {
                // Deletion is recursive. If it throws, this module stays in Items, the remaining
                // items are skipped, and the exception reaches the caller.
                Directory.Delete(item.Path, true);

                if (item.Dependencies?.Any() == true)
                {
                    // Dependency folders that are already gone are skipped instead of raising an
                    // error.
                    foreach (var directory in item.Dependencies.Where(x => Directory.Exists(x)))
                    {
                        Directory.Delete(directory, true);
                    }
                }

                // A module leaves the observable list only after its folders are deleted, so the
                // view keeps showing any module whose deletion failed.
                Items.Remove(item);
            }
        }

        /// <summary>
        /// The listed modules for which the update source (the UpdateSource setting) offers a
        /// newer version, each with that Update.
        /// </summary>
        public List<ApplicationModule> GetAvailableUpdates()
        {
            // Every loaded module's Update is reassigned on each call, so results from an earlier
            // call are replaced. Reading _items means nothing is queried before the list has
            // loaded.
            var server = new UpdateServer(Properties.Settings.Default.UpdateSource);

            foreach (var module in _items ?? Enumerable.Empty<ApplicationModule>())
            {
                module.Update = server.GetUpdate(module.ModuleName, module.Version);
            }

            // Returns an empty list, not null, when the list has not loaded.
            return _items?.Where(x => x.Update != null).ToList() ?? new List<ApplicationModule>();
        }

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }


        /// <summary>
        /// Null until the list loads; after that it is a deferred query, so it reflects IsSelected
        /// at the moment it is enumerated.
        /// </summary>
        public IEnumerable<ApplicationModule> SelectedModules
        {
            get
            {
                return _items?.Where(x => x.IsSelected);
            }
        }

        /// <summary>
        /// Counts 0 before the list loads and recounts on every read. Checking a module raises no
        /// notification here, so Uninstall raises this one explicitly.
        /// </summary>
        public int SelectedModulesCount
        {
            get
            {
                return SelectedModules?.Count() ?? 0;
            }
        }
    }
}
