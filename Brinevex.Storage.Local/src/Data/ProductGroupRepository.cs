/*
 * Stores product groups as a tree in one SQLite table, where each row points at its parent through
 * ParentGroupId and root groups have no parent. Reads come back as single groups, child ids, a
 * dictionary built over every group in Rank then Name order, or one slash-separated path per group
 * built by a recursive query. Delete removes a group and then all of its descendants inside one
 * transaction, finding them through a lazy recursive walk. Insert and Update open their own
 * connection and hand the work to ProductGroupHelper.
 */
using Brinevex.Common.Logging;
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using Brinevex.Storage.Local.Data.RowMappers;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;

namespace Brinevex.Storage.Local.Data
{
    public class ProductGroupRepository : DataRepository<ProductGroup>
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly string _SELECT_GROUPS = "SELECT Id, Name, ParentGroupId, Color, Image, Rank FROM ProductGroup";

        /// <summary>
        /// Rank sorts first and Name breaks ties, so groups with equal rank, such as after
        /// ResetRank, come out alphabetically.
        /// </summary>
        private static readonly string SELECT_ALL_GROUPS = _SELECT_GROUPS + " ORDER BY Rank, Name";

        private static readonly string DELETE_GROUP_BY_ID = "DELETE FROM ProductGroup WHERE id=:Id";

        private static readonly string GET_CHILD_GROUP_ID = "SELECT Id FROM ProductGroup WHERE ParentGroupId=:id";

        private static readonly string GET_GROUP_BY_ID = _SELECT_GROUPS + " WHERE Id=:Id";

        private static readonly string UPDATE_COLOR_AND_IMAGE = "UPDATE ProductGroup SET Color=:Color, Image=:Image WHERE Id=:Id";

        private static readonly string GET_CHILD_GROUP_IDS = "SELECT Id FROM ProductGroup WHERE ParentGroupId = :Id";

        private static readonly string PRODUCT_GROUP_EXISTS = "SELECT EXISTS(SELECT 1 FROM ProductGroup WHERE Id = :Id)";

        private static readonly string RESET_RANK = @"UPDATE ProductGroup SET Rank=0";

        private static readonly string GET_MAX_RANK = "SELECT MAX(Rank) FROM ProductGroup";

        /// <summary>
        /// sqlite_sequence keeps the last id handed out by AUTOINCREMENT for each table, which can
        /// be higher than any id still in ProductGroup after deletes.
        /// </summary>
        private static readonly string GET_LAST_PRODUCT_GROUP_ID = "select seq from sqlite_sequence where name='ProductGroup'";

        /// <summary>
        /// Starts from root groups and adds each child's name to its parent's path; for example a
        /// root "Drinks" with child "Hot" yields "Drinks" and "Drinks / Hot". Only groups reachable
        /// from a root appear, and results are sorted by the whole path text.
        /// </summary>
        private static readonly string GET_GROUPS_PATHS = @"WITH RECURSIVE cte(Id, Path) AS 
                                                            ( 
                                                                SELECT Id, Name FROM ProductGroup WHERE ParentGroupId IS NULL
                                                                UNION ALL
                                                                SELECT G.Id, cte.Path || ' / ' || G.Name FROM ProductGroup G INNER JOIN cte ON cte.Id = G.ParentGroupId
                                                            ) SELECT Id, Path FROM cte ORDER BY Path";

        private static readonly ProductGroupRowMapper productGroupRowMapper = new ProductGroupRowMapper();

        /// <summary>
        /// Turns the whole row set of SELECT_ALL_GROUPS into one ProductGroupsDictionary.
        /// </summary>
        private static readonly ProductGroupsDictionaryExtractor productGroupsDictionaryExtractor = new ProductGroupsDictionaryExtractor();

        /// <summary>
        /// Walks the tree depth first and yields each group's descendants before the group itself.
        /// For group 1 with child 2, which has child 3, it yields 3 then 2. It is lazy, so each
        /// level is queried only as the caller iterates.
        /// </summary>
        private IEnumerable<long> GetChildGroups(object id)
        {
            foreach (var childId in GetList<long>(GET_CHILD_GROUP_ID, SQLiteQueryParameter.Single("Id", id)))
            {
                foreach (var childG in GetChildGroups(childId))
                    yield return childG;

                yield return childId;
            }
        }

        /// <summary>
        /// Returns the root's items that are groups, in the order the dictionary holds them.
        /// </summary>
        public override IEnumerable<ProductGroup> All()
        {
            return GetRootGroupWithChildren().Root.Items.Where(x => x.IsGroup).Cast<ProductGroup>();
        }

        public override bool Insert(ProductGroup group)
        {
            using (var connector = new Connector(DataFile))
            {
                using (var connection = connector.GetConnection())
                {
                    connection.Open();

                    return ProductGroupHelper.Insert(group, connector, connection);
                }
            }
        }

        /// <summary>
        /// Deletes the group and then every descendant in one transaction, so either all of them go
        /// or, on failure, none do.
        /// </summary>
        public override void Delete(object id)
        {
            using (var connector = new Connector(DataFile))
            {
                using (var connection = connector.GetConnection())
                {
                    connection.Open();

                    using (var trans = connection.BeginTransaction())
                    {
                        logger.Debug("Deleting product group " + id);

                        try
                        {
                            connector.Execute(DELETE_GROUP_BY_ID, SQLiteQueryParameter.Single("Id", id), connection);

                            logger.Debug("Product group deleted.");

                            // Children are still found after the parent row is gone because the
                            // walk searches by ParentGroupId, which the child rows still hold.
                            foreach (var childId in GetChildGroups(id))
                            {
                                logger.Debug("Deleting child product group with id " + childId + ".");

                                connector.Execute(DELETE_GROUP_BY_ID, SQLiteQueryParameter.Single("Id", childId), connection);

                                logger.Debug("Child product group deleted.");
                            }

                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex);

                            // A failing rollback is only logged, so the original exception is the
                            // one rethrown.
                            try
                            {
                                trans.Rollback();
                            }
                            catch(Exception transEx)
                            {
                                logger.Error("Error occured while trying to rollback transaction", transEx);
                            }

                            throw;
                        }
                    }
                }
            }
        }

        public void Update(ProductGroup group)
        {
            using (var connector = new Connector(DataFile))
            {
                using (var connection = connector.GetConnection())
                {
                    connection.Open();

                    ProductGroupHelper.Update(group, connector, connection);
                }
            }
        }

        public override ProductGroup GetById(object id)
        {
            return Get<ProductGroup>(GET_GROUP_BY_ID, SQLiteQueryParameter.Single("Id", id), productGroupRowMapper);
        }

        public IEnumerable<long> GetChildGroupIds(object uid)
        {
            return GetList<long>(GET_CHILD_GROUP_IDS, SQLiteQueryParameter.Single("Id", uid));
        }

        public void SetColorAndImage(ProductGroup item)
        {
            Execute(UPDATE_COLOR_AND_IMAGE, new SQLiteQueryParameter[] { new SQLiteQueryParameter("Id", item.Id), new SQLiteQueryParameter("Color", item.Color), new SQLiteQueryParameter("Image", item.Image) });
        }

        /// <summary>
        /// EXISTS yields 1 or 0, so the result is true only when a row with this Id is present.
        /// </summary>
        public bool Exists(object id)
        {
            return Get<long>(PRODUCT_GROUP_EXISTS, SQLiteQueryParameter.Single("Id", id)) > 0;
        }

        public int GetLastProductGroupId()
        {
            return Convert.ToInt32(Get<long>(GET_LAST_PRODUCT_GROUP_ID));
        }

        /// <summary>
        /// First takes the single dictionary from the extractor and throws if the sequence is
        /// empty.
        /// </summary>
        public ProductGroupsDictionary GetRootGroupWithChildren()
        {
            return GetList(SELECT_ALL_GROUPS, productGroupsDictionaryExtractor).First();
        }

        /// <summary>
        /// On an empty table MAX gives NULL, which Get returns as null and Convert.ToInt32 reads
        /// as 0.
        /// </summary>
        public int GetMaxRank()
        {
            return Convert.ToInt32(Get<object>(GET_MAX_RANK));
        }

        public void ResetRank()
        {
            Execute(RESET_RANK);
        }

        /// <summary>
        /// Yields one ItemPath per group reachable from a root, through GET_GROUPS_PATHS on a new
        /// connector.
        /// </summary>
        internal IEnumerable<ItemPath> GetProductGroupsPaths()
        {
            using (var connector = new Connector(DataFile))
            {
                return connector.Select<ItemPath>(GET_GROUPS_PATHS);
            }
        }
    }
}
