/*
 * Runs msbuild on the program project with Edition=Pro and asks it to print its project
 * references. It keeps only the references that carry ModuleName metadata and treats those as the
 * Pro edition's modules. It then checks which modules are in that set. It also checks that none of
 * their build output folders holds the Lite storage library.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Brinevex.Tests.Program
{
    /// <summary>
    /// The Pro program's output as its csproj lays it out (LayOutProgramFolder): the module projects
    /// that msbuild evaluates for -p:Edition=Pro, each with the libraries of its build output.
    /// </summary>
    public class ProOutputTests
    {
        [Fact]
        public void TheProOutputShipsNeitherTheLiteStorageNorTheLoyaltyModules()
        {
            // Dropping the trailing separator makes GetFileName and GetDirectoryName below return
            // the last two folder names of the test output instead of an empty name.
            var output = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            // This assumes the test output sits five folders below the folder that holds
            // Brinevex.Pos.
            var program = Path.GetFullPath(Path.Combine(output, "..", "..", "..", "..", "..", "Brinevex.Pos", "Brinevex.Pos.csproj"));
            // The host path is used when the SDK sets it, otherwise dotnet is taken from PATH;
            // -getItem makes msbuild print the items as JSON.
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", $"msbuild \"{program}\" -p:Edition=Pro -getItem:ProjectReference") { RedirectStandardOutput = true, UseShellExecute = false };
            string items;

            using (var process = Process.Start(start))
            {
                // Reading all output before waiting keeps a full pipe from blocking the child
                // process.
                items = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
            }

            // A module's folder mirrors the test output's last two folder names: with output
            // bin/Debug/net8.0, a reference at Networking/Networking.csproj maps to
            // Networking/bin/Debug/net8.0.
            var modules = JsonDocument.Parse(items).RootElement.GetProperty("Items").GetProperty("ProjectReference").EnumerateArray()
                .Where(x => x.TryGetProperty("ModuleName", out _))
                .Select(x => (Name: x.GetProperty("ModuleName").GetString(), Folder: Path.Combine(Path.GetDirectoryName(x.GetProperty("FullPath").GetString()), "bin", Path.GetFileName(Path.GetDirectoryName(output)), Path.GetFileName(output))))
                .ToList();

            Assert.Contains(modules, x => x.Name == "Brinevex.Networking");
            Assert.DoesNotContain(modules, x => x.Name == "Brinevex.Pos.Loyalty");
            // GetFiles throws if a module's folder was never built, so every module must have been
            // built in the same configuration.
            Assert.DoesNotContain("Brinevex.Storage.Local.dll", modules.SelectMany(x => Directory.GetFiles(x.Folder, "*.dll")).Select(Path.GetFileName));
        }
    }
}
