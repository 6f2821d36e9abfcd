/*
 * Checks two process-wide services: the translation service loading a .lang XML file, and the
 * logger writing to a file set through its shared properties. Each test writes to a fresh temp
 * file named by a new GUID, so runs don't collide.
 */
using System;
using System.IO;
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Xunit;

namespace Brinevex.Tests.Foundation
{
    // Alone: the log file and its settings are the process's, shared with every other test.
    [Collection(Brinevex.Tests.Storage.TillCollection.Name)]
    public class CommonTests
    {
        [Fact]
        public void TranslationServiceReadsALangFileAndGivesAnUnknownKeyBack()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lang");
            // Save is nested under Order, so the key asked for is the element path joined with a
            // dot; the rtl attribute is what IsRightToLeft is checked against.
            File.WriteAllText(file, "<Language rtl=\"true\"><Order><Save Text=\"Save order\" /><Empty Text=\"\" /></Order></Language>");

            TranslationService.LoadTranslation(file);

            Assert.Equal("Save order", TranslationService.GetTranslation("Order.Save"));
            // A key with no entry comes back unchanged, here Order.Unknown.
            Assert.Equal("Order.Unknown", TranslationService.GetTranslation("Order.Unknown"));
            Assert.True(TranslationService.IsRightToLeft);
        }

        [Fact]
        public void LoggerWritesItsLineToItsFile()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            // Both settings go on the shared LogProperties instance before GetLogger is called.
            LogProperties.Instance.IsFileLocked = false;
            LogProperties.Instance.FilePath = file;

            ILogger logger = LoggerFactory.GetLogger<CommonTests>();
            logger.Info("dropped below the level");
            logger.Error("disk full");

            // The Info line must be absent, so the level in force sits above Info; the Error line
            // ends with the level, the test class's full name and the message.
            string line = File.ReadAllText(file).Trim();
            Assert.EndsWith("ERROR Brinevex.Tests.Foundation.CommonTests - disk full", line);
            Assert.DoesNotContain("dropped", line);
        }
    }
}
