/*
 * Registers six cost price validators and sales history plugins in a module manager's catalog.
 * Each becomes an on-demand entry named by its full type name, with state None. InitializeWith
 * takes the manager, and GetCatalogItemFrom builds each entry from a type.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Common;
using System;

namespace Brinevex.Pos.Common
{
	/// <summary>
	/// Adds the built-in cost price validators and sales history actions to the module catalog for
	/// manual initialization.
	/// </summary>
	class ApplicationModulesInitializer
	{
		/// <summary>
		/// The private constructor prevents instances, so callers use only the static
		/// InitializeWith.
		/// </summary>
		private ApplicationModulesInitializer()
		{
		}

		internal static void InitializeWith(IModuleManager manager)
		{
			manager.Catalog.Add(GetCatalogItemFrom(typeof(CostPriceValidator)));
			manager.Catalog.Add(GetCatalogItemFrom(typeof(CostPriceDiscountValidator)));
			manager.Catalog.Add(GetCatalogItemFrom(typeof(SalesHistory.ReprintPlugin)));
			manager.Catalog.Add(GetCatalogItemFrom(typeof(SalesHistory.RefundPlugin)));
			manager.Catalog.Add(GetCatalogItemFrom(typeof(SalesHistory.ChangeCustomerPlugin)));
			manager.Catalog.Add(GetCatalogItemFrom(typeof(SalesHistory.CreditPaymentsPlugin)));
		}

		private static CatalogItem GetCatalogItemFrom(Type type)
		{
			// Naming by FullName keeps names distinct for types with equal short names in other
			// namespaces.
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
