/*
 * Tests the module system. A ModuleManager over a folder catalog finds the module classes in a
 * copy of this assembly, initializes each one after the modules it depends on, and drops those
 * whose dependencies cannot be met. The event aggregator delivers a published value to its
 * subscribers in order until one of them unsubscribes. The test modules record their
 * initialization in the static list Initialized, which the first test reads back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure.Events;
using Xunit;

namespace Brinevex.Tests.Foundation
{
    [Module(Name = "Test.Third")]
    [ModuleDependency("test.second")]
    public class ThirdTestModule : IModule
    {
        public void Initialize() => ModuleManagerTests.Initialized.Add("Test.Third");
    }

    [Module(Name = "Test.Second")]
    [ModuleDependency("Test.First")]
    public class SecondTestModule : IModule
    {
        public void Initialize() => ModuleManagerTests.Initialized.Add("Test.Second");
    }

    [Module(Name = "Test.First")]
    public class FirstTestModule : IModule
    {
        public void Initialize() => ModuleManagerTests.Initialized.Add("Test.First");
    }

    /// <summary>
    /// Test.Stray and Test.Orphan form a chain that ends at Test.Missing, which no module in this
    /// file is named, so neither module can be initialized.
    /// </summary>
    [Module(Name = "Test.Stray")]
    [ModuleDependency("Test.Orphan")]
    public class StrayTestModule : IModule
    {
        public void Initialize() => ModuleManagerTests.Initialized.Add("Test.Stray");
    }

    [Module(Name = "Test.Orphan")]
    [ModuleDependency("Test.Missing")]
    public class OrphanTestModule : IModule
    {
        public void Initialize() => ModuleManagerTests.Initialized.Add("Test.Orphan");
    }

    public class TestEvent : CompositeEvent<string>
    {
    }

    public class ModuleManagerTests
    {
        /// <summary>
        /// Static, so module instances made by the manager can report to the test without holding a
        /// reference to it.
        /// </summary>
        public static readonly List<string> Initialized = new List<string>();

        [Fact]
        public void LoadsModulesOfAFolderInDependencyOrderAndRemovesOneWithAMissingDependency()
        {
            // A fresh temporary folder for each run, with the assembly copy placed under
            // Modules/Test; the catalog is given the Modules folder above it.
            string modules = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "Modules", "Test");
            Directory.CreateDirectory(modules);
            File.Copy(typeof(ModuleManagerTests).Assembly.Location, Path.Combine(modules, "Brinevex.Tests.dll"));
            var removed = new List<string>();

            using (var manager = new ModuleManager(new DirectoryModuleCatalog(Path.GetDirectoryName(modules))))
            {
                manager.ModuleRemoved += (sender, e) => removed.Add(e.CatalogItem.Name);
                manager.Initialize();

                // Test.Third names its dependency in other letter case, and still comes after it.
                Assert.Equal(new[] { "Test.First", "Test.Second", "Test.Third" }, Initialized);
                // Test.Stray, checked before the module it depends on was removed, goes too.
                Assert.Equal(new[] { "Test.Orphan", "Test.Stray" }, removed);
                // Removed modules also leave the catalog's items.
                Assert.DoesNotContain(manager.Catalog.Items, x => x.Name == "Test.Orphan" || x.Name == "Test.Stray");
            }
        }

        [Fact]
        public void EventPublishedThroughTheAggregatorReachesEverySubscriber()
        {
            var received = new List<string>();
            // Kept in a variable so that the same delegate can be passed to Unsubscribe.
            Action<string> second = x => received.Add("second " + x);
            EventAggregator.Instance.GetEvent<TestEvent>().Subscribe(x => received.Add("first " + x));
            EventAggregator.Instance.GetEvent<TestEvent>().Subscribe(second);

            EventAggregator.Instance.GetEvent<TestEvent>().Publish("a");
            EventAggregator.Instance.GetEvent<TestEvent>().Unsubscribe(second);
            EventAggregator.Instance.GetEvent<TestEvent>().Publish("b");

            // Subscribers run in the order they subscribed; after the unsubscribe only the first
            // one receives b.
            Assert.Equal(new[] { "first a", "second a", "first b" }, received);
        }
    }
}
