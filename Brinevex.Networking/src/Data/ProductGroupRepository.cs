/*
 * Reads and maintains the product group tree, where each group points to its parent through
 * ParentGroupId and root groups have a null parent. Listing loads every group ordered by Rank then
 * Name and hands the rows to a dictionary extractor, while display paths are built in SQL by a
 * recursive query. Delete and Update each open their own connection and transaction, so a group
 * and its descendants, or the helper's changes, commit or roll back together. Insert and Update
 * delegate the actual writes to ProductGroupHelper. Ranks are managed through separate calls that
 * reset them, set one and read the maximum.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using Brinevex.Common.Logging;
using Brinevex.Data;
using Brinevex.Networking.Data.RowMappers;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Networking.Data
{
    public class ProductGroupRepository : EntityRepository<ProductGroup>
    {
        /// <summary>
        /// The logger is named after the declaring type, found by reflection from this static
        /// initialiser.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Shared column list, reused by the ordered full list and by the lookup by Id.
        /// </summary>
        private static readonly string _SELECT_GROUPS = "SELECT Id, Name, ParentGroupId, Color, [Image], Rank FROM ProductGroup";
        private static readonly string SELECT_ALL_GROUPS = $"{_SELECT_GROUPS} ORDER BY Rank, Name";
        private static readonly string DELETE_GROUP_BY_ID = "DELETE FROM ProductGroup WHERE id=@Id";
        /// <summary>
        /// Used by the recursive walk inside Delete's transaction; GET_CHILD_GROUP_IDS below is the
        /// same query for callers outside a transaction.
        /// </summary>
        private static readonly string GET_CHILD_GROUP_ID = "SELECT Id FROM ProductGroup WHERE ParentGroupId=@id";

        private static readonly string GET_GROUP_BY_ID = $"{_SELECT_GROUPS} WHERE Id=@Id";

        private static readonly string UPDATE_COLOR_AND_IMAGE = "UPDATE ProductGroup SET Color=@Color, [Image]=@Image WHERE Id=@Id";

        private static readonly string GET_CHILD_GROUP_IDS = "SELECT Id FROM ProductGroup WHERE ParentGroupId = @Id";

        /// <summary>
        /// IDENT_CURRENT gives the last identity value generated for the table in any session. It
        /// returns a numeric type, which is why GetLastProductGroupId converts the result rather
        /// than reading an int directly.
        /// </summary>
        private static readonly string GET_LAST_PRODUCT_GROUP_ID = "SELECT IDENT_CURRENT('ProductGroup')";

        private static readonly string SET_RANK = "UPDATE ProductGroup SET Rank=@Rank WHERE Id=@Id";

        /// <summary>
        /// Sets every group's rank to 0, with no filter.
        /// </summary>
        private static readonly string RESET_RANK = "UPDATE ProductGroup SET Rank=0";

        /// <summary>
        /// COALESCE makes an empty table report 0 instead of NULL.
        /// </summary>
        private static readonly string GET_MAX_RANK = "SELECT COALESCE(MAX(Rank), 0) FROM ProductGroup";
      
        /// <summary>
        /// The leading semicolon ends any previous statement, as a WITH clause requires. The anchor
        /// takes root groups, and each recursion step appends " / " and the child's name. For
        /// example, root Drinks with child Hot yields "Drinks / Hot". A group whose parent chain
        /// never reaches a null parent is not listed.
        /// </summary>
        private static readonly string GET_GROUPS_PATHS = 
                                                            @";WITH cte(Id, Path)
                                                            AS
                                                            (
                                                                SELECT Id, CAST(Name AS NVARCHAR(MAX)) FROM ProductGroup WHERE ParentGroupId IS NULL
                                                                UNION ALL
                                                                SELECT ProductGroup.Id, CAST(CONCAT(cte.Path, ' / ', ProductGroup.Name) AS NVARCHAR(MAX)) FROM ProductGroup INNER JOIN cte ON cte.Id = ProductGroup.ParentGroupId
                                                            ) 
                                                            SELECT Id, Path FROM cte ORDER BY Path";

        private static readonly ProductGroupRowMapper productGroupRowMapper = new ProductGroupRowMapper();

        private static readonly ProductGroupsDictionaryExtractor productGroupsDictionaryExtractor = new ProductGroupsDictionaryExtractor();

        #region Private methods

        /// <summary>
        /// Depth-first and lazy: every descendant of a child is yielded before the child itself.
        /// For A→B→C, GetChildGroups(A) yields C, then B. Each level's query runs only while the
        /// sequence is enumerated, on the caller's transaction.
        /// </summary>
        private IEnumerable<long> GetChildGroups(object id, Connector connector, SqlTransaction transaction)
        {
            foreach (int childId in connector.Select<int>(GET_CHILD_GROUP_ID, QueryParameter.Single("Id", id), transaction: transaction))
            {
                foreach(long subChildGroupId in GetChildGroups(childId, connector, transaction))
                {
                    yield return subChildGroupId;
                }

                yield return childId; // sub childs
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Builds the whole tree, then keeps only the items directly under the root that are
        /// groups.
        /// </summary>
        public override IEnumerable<ProductGroup> All()
        {
            return GetRootGroupWithChildren().Root.Items.Where(x => x.IsGroup).Cast<ProductGroup>();
        }

        public override bool Insert(ProductGroup group)
        {
            return ProductGroupHelper.Insert(group);
        }

        /// <summary>
        /// Deletes the given group first and then each descendant, deepest first, all in one
        /// transaction. The descendants are still found after the parent row is gone, because their
        /// own rows and ParentGroupId values are not yet deleted at that point.
        /// </summary>
        public override void Delete(object id)
        {
            using (Connector connector = new Connector())
            {
                using (SqlConnection conn = new SqlConnection(Connector.ConnectionString))
                {
                    conn.Open();

                    using (SqlTransaction transaction = conn.BeginTransaction())
                    {
                        logger.Debug($"Deleting product group {id}");

                        try
                        {
                            connector.Execute(DELETE_GROUP_BY_ID, QueryParameter.Single("Id", id), transaction);

                            logger.Debug("Product group deleted.");

                            foreach (long child in GetChildGroups(id, connector, transaction))
                            {
                                logger.Debug($"Deleting child product group with id {child}.");

                                connector.Execute(DELETE_GROUP_BY_ID, QueryParameter.Single("Id", child), transaction);

                                logger.Debug("Child product group deleted.");
                            }

                            // Commits only after the group and every descendant were deleted
                            // without error.
                            transaction.Commit();
                        }
                        catch(System.Exception ex)
                        {
                            logger.Error(ex);

                            // The rollback is guarded so that a rollback failure is only logged,
                            // and the bare throw below rethrows the original exception with its
                            // stack trace.
                            try
                            {
                                transaction.Rollback();
                            }
                            catch (System.Exception rollbackEx)
                            {
                                logger.Error("Error occured while trying to rollback transaction", rollbackEx);
                            }

                            throw;
                        }
                    }
                }
            }
        }

        public void Update(ProductGroup group)
        {
            using (Connector connector = new Connector())
            {
                using (SqlConnection conn = new SqlConnection(Connector.ConnectionString))
                {
                    conn.Open();

                    using (SqlTransaction transaction = conn.BeginTransaction())
                    {
                        try
                        {
                            // The helper does its work on this transaction, so its changes are
                            // committed only if it returns normally.
                            ProductGroupHelper.Update(group, connector, transaction);

                            transaction.Commit();
                        }
                        catch(System.Exception ex)
                        {
                            logger.Error(ex);

                            transaction.Rollback();

                            throw;
                        }
                    }
                }
            }
        }

        public override ProductGroup GetById(object id)
        {
            // Looks up one group by Id and maps it with the shared row mapper.
            return Get(GET_GROUP_BY_ID, QueryParameter.Single("Id", id), productGroupRowMapper);
        }

        public IEnumerable<long> GetChildGroupIds(object uid)
        {
            return GetList<long>(GET_CHILD_GROUP_IDS, QueryParameter.Single("Id", uid));
        }

        public void SetColorAndImage(ProductGroup item)
        {
            // The image goes through ImageQueryParameter rather than a plain QueryParameter, so
            // its parameter binding is handled separately from the other values.
            Execute(UPDATE_COLOR_AND_IMAGE, new[]
            {
                    new QueryParameter("Id", item.Id),
                    new ImageQueryParameter("Image", item.Image),
                    new QueryParameter("Color", item.Color)
            });
        }

        public int GetLastProductGroupId()
        {
            // Convert.ToInt32 accepts the boxed numeric value that IDENT_CURRENT returns.
            return System.Convert.ToInt32(Get<object>(GET_LAST_PRODUCT_GROUP_ID));
        }

        public ProductGroupsDictionary GetRootGroupWithChildren()
        {
            // First throws if the extractor yields no dictionary, so callers always get a root
            // object or an exception.
            return GetList(SELECT_ALL_GROUPS, productGroupsDictionaryExtractor).First();
        }

        public void SetProductGroupRank(object productGroupId, int rank)
        {
            // Sets a single group's rank; other groups keep theirs, so any renumbering across
            // groups is up to the caller.
            Execute(SET_RANK, new[]
                    {
                        new QueryParameter("Id", productGroupId),
                        new QueryParameter("Rank", rank)
                    });
        }

        public void ResetRank()
        {
            Execute(RESET_RANK);
        }

        internal int GetMaxRank()
        {
            // Returns 0 on an empty table, thanks to the COALESCE in the query.
            return Get<int>(GET_MAX_RANK);
        }

        internal IEnumerable<ItemPath> GetProductGroupsPaths()
        {
            // Each ItemPath pairs a group Id with its full " / "-joined path, sorted
            // alphabetically by path.
            return GetEntities<ItemPath>(GET_GROUPS_PATHS);
        }
        #endregion
    }
}
