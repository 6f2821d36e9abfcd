/*
 * Exercises the installer's module list and update download against a Modules folder beside the
 * test host. The constructor moves any existing Modules folder aside as Modules.program. Each test
 * creates module folders through Folder, which records them, and Dispose deletes those and moves
 * the saved folder back. Load waits for the view model's background scan to raise Items. The
 * update test also copies add-on DLLs from the saved folder and points Settings.UpdateSource at a
 * temp folder, restoring it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Brinevex.Common.Text;
using Brinevex.Installer.Models;
using Brinevex.Installer.Properties;
using Brinevex.Installer.ViewModels;
using Xunit;

namespace Brinevex.Tests.Installer
{
    /// <summary>
    /// The installer lists the Modules folder beside the entry assembly (the test host here), which
    /// holds the program's modules that its tests read: these run in their collection, with that
    /// folder set aside.
    /// </summary>
    [Collection(Brinevex.Tests.Storage.TillCollection.Name)]
    public class InstallerTests : IDisposable
    {
        /// <summary>
        /// Static, so it is worked out once from the entry assembly's location.
        /// </summary>
        private static readonly string Modules = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Modules");
        /// <summary>
        /// Folders made by Folder; Dispose deletes those still present, since
        /// Where(Directory.Exists) skips any a test already removed.
        /// </summary>
        private readonly List<string> created = new List<string>();

        public InstallerTests()
        {
            if (Directory.Exists(Modules))
            {
                // Moves the program's own modules out so the scan sees only what the test creates;
                // Dispose and the update test both rely on this name.
                Directory.Move(Modules, Modules + ".program");
            }
        }

        /// <summary>
        /// Creates Modules/name, records it for Dispose, and writes one file into it only when
        /// fileName is given.
        /// </summary>
        private string Folder(string name, string fileName = null, string content = null)
        {
            var folder = Path.Combine(Modules, name);
            Directory.CreateDirectory(folder);
            created.Add(folder);

            if (fileName != null)
            {
                File.WriteAllText(Path.Combine(folder, fileName), content);
            }

            return folder;
        }

        private static List<ApplicationModule> Load(MainViewModel viewModel)
        {
            using (var loaded = new ManualResetEventSlim())
            {
                // Subscribed before Items is read, so the change raised when the scan ends can't
                // be missed.
                viewModel.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(MainViewModel.Items)) loaded.Set(); };

                // The first read starts the scan, which sets Items when it ends.
                _ = viewModel.Items;
                // Fails the test if the scan hasn't reported within ten seconds.
                Assert.True(loaded.Wait(TimeSpan.FromSeconds(10)));
            }

            return viewModel.Items.ToList();
        }

        [Fact]
        public void ModulesAreListedFromTheirFoldersAndAChosenModuleIsRemovedWithItsDependencies()
        {
            // These folders hold no file, yet the list expects a single Notes entry, so
            // Brinevex.Pos.Notes lists as Notes and its .Local and .Networking folders are not
            // listed apart.
            var notes = Folder("Brinevex.Pos.Notes");
            var local = Folder("Brinevex.Pos.Notes.Local");
            var networking = Folder("Brinevex.Pos.Notes.Networking");
            var plugin = Folder("Acme.Plugin", "Acme.Plugin.manifest",
                "<ApplicationModule><Name>Acme</Name><Path>elsewhere</Path><Version>3.1</Version></ApplicationModule>");
            // A manifest without a version, and no DLL, is not listed.
            Folder("Acme.Broken", "Acme.Broken.manifest", "<ApplicationModule><Name>Broken</Name></ApplicationModule>");

            var viewModel = new MainViewModel();
            var modules = Load(viewModel);

            Assert.Equal(new[] { "Acme", "Notes" }, modules.Select(x => x.Name).OrderBy(x => x));
            var acme = modules.Single(x => x.Name == "Acme");
            // The manifest's Path of elsewhere is not used: the module's Path is the folder it was
            // found in.
            Assert.Equal(plugin, acme.Path);
            Assert.Equal("3.1", acme.Version);
            Assert.NotNull(acme.Icon);

            var module = modules.Single(x => x.Name == "Notes");
            Assert.Null(module.Version);
            module.IsSelected = true;
            Assert.Equal(1, viewModel.SelectedModulesCount);

            // Removing the selected Notes deletes its folder and both Brinevex.Pos.Notes.*
            // folders, leaves Acme, and brings the selection count back to zero.
            viewModel.Remove(viewModel.SelectedModules.ToList());

            Assert.False(Directory.Exists(notes));
            Assert.False(Directory.Exists(local));
            Assert.False(Directory.Exists(networking));
            Assert.True(Directory.Exists(plugin));
            Assert.Equal(new[] { "Acme" }, viewModel.Items.Select(x => x.Name));
            Assert.Equal(0, viewModel.SelectedModulesCount);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AnOfferedUpdateIsDownloadedFromTheUpdateSourceAndItsChecksumIsChecked(bool genuine)
        {
            var source = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // Any 2.0.x is newer than the installed 1.0.0, so it is offered; the random part gives
            // each run its own download file name.
            var version = $"2.0.{new Random().Next(1, 60000)}";
            var previous = Settings.Default.UpdateSource;
            string downloaded = null;

            // The add-ons as the program builds them: their product version is "1.0.0+<commit>".
            foreach (var name in new[] { "Brinevex.Pos.Notes", "Brinevex.Pos.NamedOrder" })
            {
                // Copies the built add-on DLLs from the moved-aside program folder, so those
                // modules must exist there for this test.
                File.Copy(Path.Combine(Modules + ".program", name, name + ".dll"), Path.Combine(Folder(name), name + ".dll"));
                Directory.CreateDirectory(Path.Combine(source, name));
            }
            Folder("Acme.Plugin", "Acme.Plugin.manifest", "<ApplicationModule><Name>Acme</Name><Version>3.1</Version></ApplicationModule>");
            Directory.CreateDirectory(Path.Combine(source, "Acme.Plugin"));
            File.WriteAllText(Path.Combine(source, "Brinevex.Pos.Notes", $"{version}.exe"), "installer");
            // 1.0 is not newer than the installed 1.0.0, so the single Notes offer is the 2.0.x
            // installer.
            File.WriteAllText(Path.Combine(source, "Brinevex.Pos.Notes", "1.0.exe"), "older installer");
            // Not newer than the installed 1.0.0 and 3.1, so not offered.
            File.WriteAllText(Path.Combine(source, "Brinevex.Pos.NamedOrder", "0.5.exe"), "older installer");
            // An equal version is not offered either; only a newer one is.
            File.WriteAllText(Path.Combine(source, "Brinevex.Pos.NamedOrder", "1.0.0.exe"), "same installer");
            File.WriteAllText(Path.Combine(source, "Acme.Plugin", "3.0.exe"), "older installer");

            try
            {
                // Set inside try, so the finally restores the previous source even when an
                // assertion fails.
                Settings.Default.UpdateSource = source;
                var viewModel = new MainViewModel();
                Load(viewModel);

                var updates = viewModel.GetAvailableUpdates();

                var module = Assert.Single(updates);
                Assert.Equal("Brinevex.Pos.Notes", module.ModuleName);
                Assert.Equal(version, module.Update.Version);

                if (!genuine)
                {
                    // Replaces the offered checksum with one that no longer matches the downloaded
                    // file.
                    module.Update.MD5Hash = new string('0', 32);
                }

                // The constructor only asks WPF whether a designer shows the window, and WPF does
                // not load here; every field starts at its default value either way.
                var updater = (UpdaterWindowViewModel)RuntimeHelpers.GetUninitializedObject(typeof(UpdaterWindowViewModel));
                updater.AvailableUpdates = updates;
                using (var done = new ManualResetEventSlim())
                {
                    // Done is set when IsBusy turns back to false, at the end of the download and
                    // install attempt.
                    updater.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(UpdaterWindowViewModel.IsBusy) && !updater.IsBusy) done.Set(); };

                    updater.RunDownload();

                    Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
                }

                // The version with dots turned to underscores, an underscore, then the version and
                // .exe; 2.0.123 gives 2_0_123_2.0.123.exe under Updates in the local application
                // data folder.
                downloaded = Path.Combine(UpdaterWindowViewModel.GetLocalApplicationDataDirectory(), "Updates", $"{version.Replace('.', '_')}_{version}.exe");
                Assert.True(updater.IsDownloadComplete);
                Assert.Equal(1, updater.DownloadCount);
                // The installer is started only when its checksum matches; this one can't start
                // here, so the file stays and an error is shown either way: the wrong checksum,
                // or the failed start.
                Assert.True(updater.HasErrors);
                // Only the bad-checksum run shows the invalid-file message; the genuine run's
                // error comes from the failed start.
                Assert.Equal(!genuine, updater.ErrorMessage == TranslationService.GetTranslation("Settings.About.Update.Check.Error.InvalidFile"));
                Assert.False(updater.IsInstallComplete);
                Assert.Equal("installer", File.ReadAllText(downloaded));
            }
            finally
            {
                Settings.Default.UpdateSource = previous;
                // Deletes the temp update source and then the downloaded installer; downloaded is
                // still null if the test failed before the path was built.
                Directory.Delete(source, true);

                if (downloaded != null)
                {
                    File.Delete(downloaded);
                }
            }
        }

        /// <summary>
        /// Runs after each test. The Modules folder is deleted and the saved one moved back only
        /// when Modules.program exists, that is, when the constructor moved one aside.
        /// </summary>
        public void Dispose()
        {
            foreach (var folder in created.Where(Directory.Exists))
            {
                Directory.Delete(folder, true);
            }

            if (Directory.Exists(Modules + ".program"))
            {
                Directory.Delete(Modules, true);
                Directory.Move(Modules + ".program", Modules);
            }
        }
    }
}
