using Brinevex.Modularity;
using Brinevex.Pos.Common;
using System;

namespace Brinevex.Pos.Common
{
	/// <summary>
	/// Adds the built-in cost price validators to the module catalog for manual initialization.
	/// </summary>
	class ApplicationModulesInitializer
	{
		private ApplicationModulesInitializer()
		{
		}

		internal static void InitializeWith(IModuleManager manager)
		{
			manager.Catalog.Add(GetCatalogItemFrom(typeof(CostPriceValidator)));
			manager.Catalog.Add(GetCatalogItemFrom(typeof(CostPriceDiscountValidator)));
		}

		private static CatalogItem GetCatalogItemFrom(Type type)
		{
			return new CatalogItem
			{
				InitializationType = InitializationType.OnDemand,
				Name = type.FullName,
				Type = type,
				State = ModuleState.None,
			};
		}
	}
}
