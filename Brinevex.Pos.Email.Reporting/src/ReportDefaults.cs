/*
 * Supplies the fixed list of seventeen reports, each pairing a file name with a translated display
 * name. SettingsViewModel inserts an entry at index 0 of this list and matches saved selections
 * against FileName with exact Equals. A changed FileName therefore makes previously saved
 * selections of that report vanish when the settings are next loaded.
 */
using System.Collections.Generic;
using Brinevex.Common.Text;
using Brinevex.Pos.Core.Models;

internal class ReportDefaults
{
    /// <summary>
    /// Each read builds a new list and runs the translation lookups again, so a caller may insert
    /// into or remove from its copy without affecting other callers.
    /// </summary>
    internal static List<Report> Defaults
    {
        get
        {
            // The order here is the order the entries appear in after the inserted first entry, at
            // indices 1 to 17 of SettingsViewModel.Reports.
            return new List<Report>
            {
                new Report
                {
                    FileName = i.a(16161),
                    Name = TranslationService.GetTranslation(i.a(16187))
                },
                new Report
                {
                    FileName = i.a(16148),
                    Name = TranslationService.GetTranslation(i.a(16361))
                },
                new Report
                {
                    FileName = i.a(16333),
                    Name = TranslationService.GetTranslation(i.a(16294))
                },
                new Report
                {
                    FileName = i.a(16318),
                    Name = TranslationService.GetTranslation(i.a(16269))
                },
                new Report
                {
                    FileName = i.a(15974),
                    Name = TranslationService.GetTranslation(i.a(15987))
                },
                new Report
                {
                    FileName = i.a(15951),
                    Name = TranslationService.GetTranslation(i.a(15909))
                },
                new Report
                {
                    FileName = i.a(15930),
                    Name = TranslationService.GetTranslation(i.a(15899))
                },
                new Report
                {
                    FileName = i.a(16123),
                    Name = TranslationService.GetTranslation(i.a(16088))
                },
                new Report
                {
                    FileName = i.a(16004),
                    Name = TranslationService.GetTranslation(i.a(16031))
                },
                new Report
                {
                    FileName = i.a(15721),
                    Name = TranslationService.GetTranslation(i.a(15680))
                },
                new Report
                {
                    FileName = i.a(15654),
                    Name = TranslationService.GetTranslation(i.a(15677))
                },
                new Report
                {
                    FileName = i.a(15625),
                    Name = TranslationService.GetTranslation(i.a(15845))
                },
                new Report
                {
                    FileName = i.a(15856),
                    Name = TranslationService.GetTranslation(i.a(15820))
                },
                new Report
                {
                    FileName = i.a(15783),
                    Name = TranslationService.GetTranslation(i.a(15748))
                },
                new Report
                {
                    FileName = i.a(15457),
                    Name = TranslationService.GetTranslation(i.a(15484))
                },
                new Report
                {
                    FileName = i.a(15447),
                    Name = TranslationService.GetTranslation(i.a(15394))
                },
                new Report
                {
                    FileName = i.a(15367),
                    Name = TranslationService.GetTranslation(i.a(15377))
                }
            };
        }
    }
}
