/*
 * Checks that a whitespace-only Required property is reported through the indexer, Error and
 * IsValid, that an unmarked property has no error, and that the error clears once the value is
 * filled.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using Brinevex.Pos.ViewModels;
using Xunit;

namespace Brinevex.Tests.ViewModels
{
    public class ValidatedViewModelTests
    {
        private class CountryViewModel : ValidatedViewModel
        {
            [Required]
            public string Name { get; set; }

            public string Note { get; set; }
        }

        [Fact]
        public void BlankRequiredFieldIsRefusedWithItsMessageUntilFilled()
        {
            // Sets the message so {0} takes the property name, giving "Name is required".
            TranslationService.LanguageDictionary["Validations.Required.Error.Message"] = "{0} is required";
            var viewModel = new CountryViewModel { Name = "  " };

            Assert.Equal("Name is required", viewModel["Name"]);
            Assert.Equal("Name is required", viewModel.Error);
            Assert.False(viewModel.IsValid);
            Assert.Null(viewModel["Note"]);

            viewModel.Name = "Malta";

            Assert.Null(viewModel["Name"]);
            Assert.True(viewModel.IsValid);
        }
    }
}
