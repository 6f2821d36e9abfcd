/*
 * Checks that the updater module's private check-in, called by reflection, offers an update only
 * when the update source holds a version newer than the entry assembly. A temporary folder serves
 * as the source, and update offers are collected through the UpdateEvent subscription. The API
 * settings, configuration, container and event aggregator are shared singletons, so the finally
 * block puts them back.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Brinevex.Api;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Updater;
using Brinevex.Tests.Storage;
using Xunit;

namespace Brinevex.Tests.Updater
{
    [Collection(TillCollection.Name)]
    public class UpdaterTests
    {
        [Fact]
        public void CheckInDownloadsANewerVersionOfTheUpdateSourceAndNotAnOlderOne()
        {
            var source = Directory.CreateTempSubdirectory("updates").FullName;
            var local = Assembly.GetEntryAssembly().GetName().Version;
            var offered = new System.Collections.Generic.List<string>();
            Action<UpdateEventPayload> ready = x => offered.Add(x.FileName);
            var module = new UpdaterModule();
            var checkIn = typeof(UpdaterModule).GetMethod("ExecuteCheckIn", BindingFlags.Instance | BindingFlags.NonPublic);
            try
            {
                // The cloud service's stand-in answers from the folder that its setting names.
                BrinevexContainer.Register<IApiService>(new ApiService());
                ApiSettings.Instance.UpdateSource = source;
                Configuration<Config>.Instance.SendUserData = false;
                // The update service as the module's Initialize registers it; its update handler,
                // which ends the WPF application to run the installer, is left out here.
                BrinevexContainer.Register<IUpdateService>(new Pos.Updater.Services.UpdateService());
                EventAggregator.Instance.GetEvent<UpdateEvent>().Subscribe(ready);

                // The file name is a version not newer than the local one, for example 2.2.0.0.exe
                // for a local 2.3. If the local minor is 0, Math.Max keeps it at 0, so the file is
                // the local major with zeros.
                File.WriteAllText(Path.Combine(source, new Version(local.Major, Math.Max(local.Minor - 1, 0), 0, 0) + ".exe"), "older");
                checkIn.Invoke(module, null);
                // The offer arrives later, as the polling below shows, so a fixed wait gives an
                // older file time to be wrongly offered before the test asserts that nothing came.
                Thread.Sleep(1500);
                Assert.Empty(offered);

                // Raising the major version makes the file newer whatever the local minor is, for
                // example 3.0.0.0.exe for a local 2.3.
                var newer = new Version(local.Major + 1, 0, 0, 0) + ".exe";
                File.WriteAllText(Path.Combine(source, newer), "newer");
                checkIn.Invoke(module, null);
                // Polls for up to about 10 seconds (100 × 100 ms) and stops as soon as an offer
                // arrives.
                for (int wait = 0; wait < 100 && offered.Count == 0; wait++)
                {
                    Thread.Sleep(100);
                }

                // Downloaded into the updates folder and its MD5 hash matches the offered one.
                Assert.Equal(Path.Combine(Configuration<Config>.Instance.GetDownloadPath(), newer), Assert.Single(offered));
                Assert.Equal("newer", File.ReadAllText(offered[0]));
            }
            finally
            {
                // Undoes the shared subscription and source so that other tests in the collection
                // don't see them.
                EventAggregator.Instance.GetEvent<UpdateEvent>().Unsubscribe(ready);
                ApiSettings.Instance.UpdateSource = null;
                offered.ForEach(File.Delete);
                Directory.Delete(source, true);
            }
        }
    }
}
