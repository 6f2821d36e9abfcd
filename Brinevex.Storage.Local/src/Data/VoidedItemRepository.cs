/*
 * Persists voided order items and manages the ranked list of void reasons in SQLite, using the
 * base Repository's Execute and GetList helpers. Void reasons are read in Rank order, either in
 * full or as names only. They are saved in bulk: rows without an Id are inserted and get their new
 * Id written back. Voiding an item copies order, user, product, discount and voider details into
 * one PosVoid row.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using Brinevex.Storage.Local.Data.RowMappers;
using System;
using System.Collections.Generic;
using System.Linq;
using Brinevex.Pos.Facade.Persistence;
using System.Data.SQLite;

namespace Brinevex.Storage.Local.Data
{
	internal class VoidedItemRepository : Repository, IVoidedItemsRepository
	{
		#region Members

		/// <summary>
		/// The column list is built from PosVoid member names, except the reason column, which is
		/// Reason and is bound from :VoidReason. The VALUES placeholders must keep the same order
		/// as the columns.
		/// </summary>
		static readonly string INSERT_VOIDED_ITEM = @"INSERT INTO " + nameof(PosVoid) + @" (
                        " + nameof(PosVoid.OrderNumber) + @",
                        " + nameof(PosVoid.UserId) + @",
                        " + nameof(PosVoid.UserName) + @",
                        " + nameof(PosVoid.ProductId) + @",
                        " + nameof(PosVoid.ProductName) + @",
                        " + nameof(PosVoid.RoundNumber) + @",
                        " + nameof(PosVoid.Quantity) + @",
                        " + nameof(PosVoid.Price) + @",
                        " + nameof(PosVoid.Discount) + @",
                        " + nameof(PosVoid.DiscountType) + @",
                        " + nameof(PosVoid.Total) + @",
                        " + nameof(PosVoid.IsConfirmed) + @",
                        Reason,
                        " + nameof(PosVoid.VoidedBy) + @",
                        " + nameof(PosVoid.VoidedByName) + @",
                        " + nameof(PosVoid.Bundle) + @",
                        " + nameof(PosVoid.DateCreated) + @",
                        " + nameof(PosVoid.DateVoided) + @"
                    )
                    VALUES (:" + nameof(PosVoid.OrderNumber) + @",
                            :" + nameof(PosVoid.UserId) + @",
                            :" + nameof(PosVoid.UserName) + @",
                            :" + nameof(PosVoid.ProductId) + @",
                            :" + nameof(PosVoid.ProductName) + @",
                            :" + nameof(PosVoid.RoundNumber) + @",
                            :" + nameof(PosVoid.Quantity) + @",
                            :" + nameof(PosVoid.Price) + @",
                            :" + nameof(PosVoid.Discount) + @",
                            :" + nameof(PosVoid.DiscountType) + @",
                            :" + nameof(PosVoid.Total) + @",
                            :" + nameof(PosVoid.IsConfirmed) + @",
                            :VoidReason,
                            :" + nameof(PosVoid.VoidedBy) + @",
                            :" + nameof(PosVoid.VoidedByName) + @",
                            :" + nameof(PosVoid.Bundle) + @",
                            :" + nameof(PosVoid.DateCreated) + @",
                            :" + nameof(PosVoid.DateVoided) + @")";

		/// <summary>
		/// Both reason queries sort by Rank, so callers see reasons in their saved rank order.
		/// </summary>
		static readonly string SELECT_VOIDED_REASONS = $"SELECT Id, Name, Rank, DateCreated FROM VoidReason ORDER BY Rank";
		static readonly string SELECT_VOIDED_REASONS_NAMES = $"SELECT Name FROM VoidReason ORDER BY Rank";
		static readonly string INSERT_VOID_REASON = $"INSERT INTO VoidReason (Name, Rank, DateCreated) VALUES (:Name, :Rank, :DateCreated)";
		/// <summary>
		/// Only Rank is changed for existing reasons. Name and DateCreated are not rewritten.
		/// </summary>
		static readonly string UPDATE_VOID_REASON = $"UPDATE VoidReason SET Rank=:Rank WHERE Id=:Id";
		static readonly string DELETE_VOID_REASON = $"DELETE FROM VoidReason WHERE Id=:Id";

		#endregion

		static readonly RowMappers.VoidReasonRowMapper voidReasonRowMapper = new RowMappers.VoidReasonRowMapper();

		#region Methods

		public IEnumerable<VoidReason> GetVoidReasons()
		{
			return GetList(SELECT_VOIDED_REASONS, voidReasonRowMapper);
		}

		public IEnumerable<string> GetVoidReasonsNames()
		{
			return GetList<string>(SELECT_VOIDED_REASONS_NAMES);
		}

		/// <summary>
		/// Walks the list in order. A non-null Id means the row exists, so only its Rank is
		/// updated. Otherwise the reason is inserted and its Id is set from the last insert id, so
		/// saving the same list again updates the rows instead of inserting them twice. A null list
		/// throws before anything is written.
		/// </summary>
		public void Save(List<VoidReason> reasons)
		{
			foreach (var reason in reasons)
			{
				if (reason.Id != null)
				{
					Execute(UPDATE_VOID_REASON, new[]
					{
						new SQLiteQueryParameter(nameof(VoidReason.Rank), reason.Rank),
						new SQLiteQueryParameter(nameof(VoidReason.Id), reason.Id)
					});
				}
				else
				{
					long lastInsertId;
					Execute(INSERT_VOID_REASON, new[]
					{
						new SQLiteQueryParameter(nameof(VoidReason.Name), reason.Name),
						new SQLiteQueryParameter(nameof(VoidReason.Rank), reason.Rank),
						new SQLiteQueryParameter(nameof(VoidReason.DateCreated), reason.DateCreated)
					},
						out lastInsertId);

					reason.Id = lastInsertId;
				}
			}
		}

		/// <summary>
		/// Deletes by Id. An id with no row makes the DELETE match nothing.
		/// </summary>
		public void Delete(object id)
		{
			Execute(DELETE_VOID_REASON, 
				SQLiteQueryParameter.Single(nameof(VoidReason.Id), id));
		}

		/// <summary>
		/// Needs order.User and item.Product to be set, because their members are read directly.
		/// VoidedBy may be null, which leaves both voider columns null.
		/// </summary>
		public void SaveVoidedItem(OrderItem item, Order order)
		{
			var query = INSERT_VOIDED_ITEM;

			// Quantity and Total are stored as absolute values, so a line held as quantity -2 and
			// total -7.00 is written as 2 and 7.00. DateVoided falls back to the current local
			// time when unset.
			var parameters = new[]
			{
				new SQLiteQueryParameter(nameof(PosVoid.OrderNumber), order.OrderNumber),
				new SQLiteQueryParameter(nameof(PosVoid.UserId), order.User.Id),
				new SQLiteQueryParameter(nameof(PosVoid.UserName), order.User.FullName),
				new SQLiteQueryParameter(nameof(PosVoid.ProductId), item.Product.Id),
				new SQLiteQueryParameter(nameof(PosVoid.ProductName), item.Product.Name),
				new SQLiteQueryParameter(nameof(PosVoid.RoundNumber), item.RoundNumber),
				new SQLiteQueryParameter(nameof(PosVoid.Quantity), Math.Abs(item.Quantity)),
				new SQLiteQueryParameter(nameof(PosVoid.Price), item.Price),
				new SQLiteQueryParameter(nameof(PosVoid.Discount), item.Discount.Value),
				new SQLiteQueryParameter(nameof(PosVoid.DiscountType), (int)item.Discount.DiscountType),
				new SQLiteQueryParameter(nameof(PosVoid.Total), Math.Abs(item.Total)),
				new SQLiteQueryParameter(nameof(PosVoid.IsConfirmed), item.IsConfirmed),
				new SQLiteQueryParameter("VoidReason", item.VoidReason),
				new SQLiteQueryParameter(nameof(PosVoid.VoidedBy), item.VoidedBy?.Id),
				new SQLiteQueryParameter(nameof(PosVoid.VoidedByName), item.VoidedBy?.FullName),
				new SQLiteQueryParameter(nameof(PosVoid.Bundle), item.Bundle),
				new SQLiteQueryParameter(nameof(PosVoid.DateCreated), item.DateCreated),
				new SQLiteQueryParameter(nameof(PosVoid.DateVoided), item.DateVoided ?? DateTime.Now)
			};

			Execute(query, parameters);
		}

		#endregion
	}
}
