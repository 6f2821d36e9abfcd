/*
 * Runs every discount validator in turn and stops at the first failure the cashier cannot or does
 * not override.
 */
using System.Linq;
using System.Windows;
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Common
{
	public class DiscountValidationExecutor
	{
		private DiscountValidationExecutor()
		{
		}

		public static bool IsValid(DiscountEventArgs e)
		{
			foreach (var validator in BrinevexContainer.Resolve<ItemsLocator>().GetItems<Core.Validation.IDiscountValidator>().ToList())
			{
				var result = validator.Validate(e);

				// A null or valid result passes. An ignorable failure shows Yes/No and continues
				// only on Yes, and any other failure shows OK and fails.
				if (result?.IsValid == false)
				{
					var dialogResult = BrinevexContainer.Resolve<IDialogService>().ShowDialog(result.Message,
						result.Error, result.CanIgnore ? MessageBoxButton.YesNo : MessageBoxButton.OK, DialogType.Warning);

					if (dialogResult != true || !result.CanIgnore)
					{
						return false;
					}
				}
			}

			return true;
		}
	}
}
