/*
 * Tests three kinds of checks. The first is model validation through validators found in a module
 * catalog registered in BrinevexContainer. The second is an attribute validator run on a list, and
 * the third is the plugin compatibility check against a manifest file. Messages come from
 * TranslationService keys that the test fills in, so each expected text traces back to one key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Validation;
using Brinevex.Pos.Core.Validation.Attributes;
using Brinevex.Pos.Core.Validation.Compatibility;
using Xunit;

namespace Brinevex.Tests.Core
{
    /// <summary>
    /// The prefix names the language keys of the properties. The first test gives Tests.Shelf.Code
    /// the text "Shelf code", which fills the {0} of the length message, while {1} takes the limit
    /// 5.
    /// </summary>
    [LanguageKeyPrefix("Tests.Shelf")]
    public class Shelf
    {
        [MaxLength(5)]
        public string Code { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// Its checks come from the model's attributes, here the MaxLength of Code.
    /// </summary>
    public class ShelfLengthValidator : AttributeValidator<Shelf>
    {
    }

    public class ShelfNameValidator : IModelValidator<Shelf>
    {
        /// <summary>
        /// The test expects a failure of this optional validator to come back with CanIgnore true,
        /// while the length failure cannot be ignored.
        /// </summary>
        public bool IsOptional => true;

        public void Initialize()
        {
        }

        public ValidationResult Validate(Shelf input)
        {
            return string.IsNullOrEmpty(input.Name) ? new ValidationResult(false) { Error = "Missing", Message = "Name is required" } : new ValidationResult(true);
        }

        public IEnumerable<ValidationResult> Validate(IEnumerable<Shelf> input)
        {
            return input.Select(Validate);
        }
    }

    // Registers its own ItemsLocator in the shared container, so it runs apart from the Till tests.
    [Collection(Brinevex.Tests.Storage.TillCollection.Name)]
    public class ValidationTests
    {
        private class TestCatalog : ModuleCatalog
        {
            public override void Initialize()
            {
            }
        }

        [Fact]
        public void ModelWithTooLongAndEmptyFieldsIsRefusedWithTheirMessages()
        {
            TranslationService.LanguageDictionary["Validations.MaxLength.Error.Message"] = "{0}: at most {1} characters";
            TranslationService.LanguageDictionary["Tests.Shelf.Code"] = "Shelf code";
            var catalog = new TestCatalog();
            catalog.Add(new CatalogItem("Shelf.Name", typeof(ShelfNameValidator)));
            catalog.Add(new CatalogItem("Shelf.Length", typeof(ShelfLengthValidator)));
            BrinevexContainer.Register(new ItemsLocator(new ModuleManager(catalog)));

            // Both fields fail here: 8 characters against 5, and an empty name. The expected
            // message is still the length one, though the name validator is listed first in the
            // catalog.
            var shelf = new Shelf { Code = "A-123456", Name = "" };
            var tooLong = ModelValidator.Validate(shelf);

            Assert.False(tooLong.IsValid);
            Assert.False(tooLong.CanIgnore);
            Assert.Same(shelf, tooLong.Data);
            Assert.Equal("Shelf code: at most 5 characters", tooLong.Message);

            shelf.Code = "A-1";
            var missing = ModelValidator.Validate(shelf);

            Assert.False(missing.IsValid);
            Assert.True(missing.CanIgnore);
            Assert.Equal("Name is required", missing.Message);

            shelf.Name = "Top";
            Assert.True(ModelValidator.ValidateMany(new[] { shelf }).IsValid);
        }

        [Fact]
        public void AttributeValidatorReportsEveryTooLongObjectOfAList()
        {
            var results = new ShelfLengthValidator().Validate(new[] { new Shelf { Code = "123456" }, new Shelf { Code = "1" }, new Shelf { Code = "7654321" } })
                .Select(x => ((Shelf)x.Data).Code).ToList();

            // Only the two codes longer than 5 come back, in list order; the one-character code
            // gives no result.
            Assert.Equal(new[] { "123456", "7654321" }, results);
        }

        [Fact]
        public void CompatibilityValidatorComparesTheFileVersionWithTheManifest()
        {
            // The manifest is read from the program folder. Common needs at least 0.9 and
            // Modularity 99.0, a version the Modularity file is expected to be below.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CompatibilityManifest.xml"),
                "<CompatibilityManifest><Plugins>" +
                "<CompatibilityInfo><Name>Common</Name><Path>Brinevex.Common.dll</Path><MinVersion>0.9</MinVersion></CompatibilityInfo>" +
                "<CompatibilityInfo><Name>Modularity</Name><Path>Brinevex.Modularity.dll</Path><MinVersion>99.0</MinVersion></CompatibilityInfo>" +
                "</Plugins></CompatibilityManifest>");

            string Bin(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);

            var old = CompatibilityValidator.Validate(Bin("Brinevex.Modularity.dll"));
            var unlisted = CompatibilityValidator.Validate(Bin("Brinevex.Pos.Core.dll"));

            Assert.True(CompatibilityValidator.Validate(Bin("Brinevex.Common.dll")).IsCompatible);
            Assert.False(old.IsCompatible);
            // ToString joins the name and the minimum version.
            Assert.Equal("Modularity 99.0", old.CompatibilityInfo.ToString());
            // A file absent from the manifest passes with no compatibility info.
            Assert.True(unlisted.IsCompatible);
            Assert.Null(unlisted.CompatibilityInfo);
        }
    }
}
