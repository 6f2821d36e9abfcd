/*
 * Resolves discount plugins lazily and decides whether fixed and cart discounts are allowed: a
 * discount type is allowed when no plugin exists or every plugin allows it.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Common
{
	public static class DiscountPluginResolver
	{
		/// <summary>
		/// The plugin list and both flags are computed on first access and kept for the process, so
		/// plugins added afterwards are not seen.
		/// </summary>
		private static List<IDiscountPlugin> _handlers;

		public static List<IDiscountPlugin> Handlers => _handlers ?? (_handlers = BrinevexContainer.Resolve<ItemsLocator>().GetItems<IDiscountPlugin>().ToList());

		private static bool? _isFixedDiscountAllowed;
		private static bool? _isCartDiscountAllowed;

		public static bool IsFixedDiscountAllowed
		{
			get
			{
				if (!_isFixedDiscountAllowed.HasValue)
				{
					_isFixedDiscountAllowed = Handlers.Count == 0 || Handlers.All(x => x.IsFixedDiscountAllowed);
				}

				return _isFixedDiscountAllowed.Value;
			}
		}

		public static bool IsCartDiscountAllowed
		{
			get
			{
				if (!_isCartDiscountAllowed.HasValue)
				{
					_isCartDiscountAllowed = Handlers.Count == 0 || Handlers.All(x => x.IsCartDiscountAllowed);
				}

				return _isCartDiscountAllowed.Value;
			}
		}
	}
}
