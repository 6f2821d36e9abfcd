/*
 * Loads floor plans with their tables and saves a batch of plan and table changes in one SQLite
 * transaction. All uses a left join, so a plan with no tables still yields a row;
 * FloorPlanExtractor turns the rows into FloorPlan objects. Save walks the request in a fixed
 * order: each plan is inserted or updated, then its tables, then the requested deletions run, then
 * the transaction commits. New keys are written onto the request objects as they are created, and
 * all of them are reset to null if any step fails.
 */
using System.Collections.Generic;
using System.Reflection;
using Brinevex.Common.Logging;
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using Brinevex.Storage.Local.Data.RowMappers;

namespace Brinevex.Storage.Local.Data
{
    /// <summary>
    /// Represents floor plan repository
    /// </summary>
    public class FloorPlanRepository : DataRepository<FloorPlan>
    {
        /// <summary>
        /// Used only by Save to log a failed save and a failed rollback.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// For a plan with no tables the T columns come back NULL. P.Color sits after the table
        /// columns, so the extractor's positions depend on this order.
        /// </summary>
        private static readonly string SELECT_ALL = @"SELECT P.Id, P.Name, T.Id, T.Name, T.PositionX, T.PositionY, T.Width, T.Height, T.IsRound, P.Color FROM FloorPlan P LEFT JOIN FloorPlanTable T ON P.Id = T.FloorPlanId";

        private static readonly string INSERT_FLOOR_PLAN = "INSERT INTO FloorPlan (Name, Color) VALUES (:Name, :Color)";

        private static readonly string UPDATE_FLOOR_PLAN = "UPDATE FloorPlan SET Name=:Name, Color=:Color WHERE Id=:id";

        private static readonly string DELETE_FLOOR_PLAN = "DELETE FROM FloorPlan WHERE Id=:id";

        private static readonly string INSERT_PLAN_TABLE = "INSERT INTO FloorPlanTable (FloorPlanId, Name, PositionX, PositionY, Width, Height, IsRound) VALUES (@FloorPlanId, @Name, @PositionX, @PositionY, @Width, @Height, @IsRound)";

        /// <summary>
        /// FloorPlanId is not in the SET list, so updating a table never moves it to another plan.
        /// </summary>
        private static readonly string UPDATE_PLAN_TABLE = "UPDATE FloorPlanTable SET Name=:Name, PositionX=:PositionX, PositionY=:PositionY, Width=:Width, Height=:Height, IsRound=:IsRound WHERE Id=:Id";

        private static readonly string DELETE_PLAN_TABLE = "DELETE FROM FloorPlanTable WHERE Id=:Id";

        private static readonly FloorPlanExtractor floorPlanExtractor = new FloorPlanExtractor();

        public override IEnumerable<FloorPlan> All()
        {
            return GetList(SELECT_ALL, floorPlanExtractor);
        }

        /// <summary>
        /// Saves floor plans.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <exception cref="System.Exception">The exception that is thrown when an unknown error occurs during query execution.</exception>
        public void Save(FloorPlanUpdateRequest request)
        {
            // Each Execute below is given this connection, so every statement runs on the
            // connection that holds the transaction.
            using (var c = new Connector(DataFile))
            {
                using (var connection = c.GetConnection())
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        // Undo actions for ids assigned during this call. Without them, a failed
                        // save would leave objects that look stored but have no rows, and a retry
                        // would try to update them instead of inserting them.
                        var resetInsertedIds = new List<System.Action>();

                        try
                        {
                            foreach (var plan in request.FloorPlans)
                            {
                                // A null Id marks a plan that is not yet stored.
                                if (plan.Id == null)
                                {
                                    //inserting
                                    long lastInsertRowId = 0;
                                    c.Execute(INSERT_FLOOR_PLAN, new List<SQLiteQueryParameter>() {
                                        new SQLiteQueryParameter("Name", plan.Name),
                                        new SQLiteQueryParameter("Color", plan.Color) }, connection, out lastInsertRowId);

                                    // The id is written back onto the request object, so the
                                    // caller sees the new keys after a successful save; they are
                                    // cleared again if a later step rolls back.
                                    plan.Id = lastInsertRowId;
                                    // The foreach variable is fresh on each iteration, so each
                                    // lambda resets its own plan.
                                    resetInsertedIds.Add(() => plan.Id = null);
                                }
                                else
                                {
                                    //Updating
                                    c.Execute(UPDATE_FLOOR_PLAN, new List<SQLiteQueryParameter>() {
                                        new SQLiteQueryParameter("Id", plan.Id),
                                        new SQLiteQueryParameter("Name", plan.Name),
                                        new SQLiteQueryParameter("Color", plan.Color) }, connection);
                                }

                                //Save plan items
                                foreach (var item in plan.Items)
                                {
                                    // By now plan.Id holds either the existing key or the one just
                                    // assigned, so tables of a new plan get the new key. The plan
                                    // must be written before its tables for this to work.
                                    var parameters = new List<SQLiteQueryParameter>()
                                    {
                                        new SQLiteQueryParameter("FloorPlanId", plan.Id),
                                        new SQLiteQueryParameter("Name", item.Name),
                                        new SQLiteQueryParameter("PositionX", item.X),
                                        new SQLiteQueryParameter("PositionY", item.Y),
                                        new SQLiteQueryParameter("Width", item.Width),
                                        new SQLiteQueryParameter("Height", item.Height),
                                        new SQLiteQueryParameter("IsRound", item.IsRound ? 1 : 0)
                                    };

                                    // Tables use the same rule as plans: a null Id means insert,
                                    // otherwise update.
                                    if (item.Id == null)
                                    {
                                        //Insert
                                        long lastInsertRowId = 0;

                                        c.Execute(INSERT_PLAN_TABLE, parameters, connection, out lastInsertRowId);

                                        item.Id = lastInsertRowId;
                                        resetInsertedIds.Add(() => item.Id = null);
                                    }
                                    else
                                    {
                                        //Update
                                        parameters.Insert(0, new SQLiteQueryParameter("Id", item.Id));

                                        c.Execute(UPDATE_PLAN_TABLE, parameters, connection);
                                    }
                                }
                            }

                            //Delete requested entities
                            foreach (var deletedItem in request.DeletedFloorPlans)
                            {
                                // Deletions run after all saves in the same transaction. A plan
                                // that appears both in FloorPlans and in DeletedFloorPlans is
                                // saved first and then deleted.
                                c.Execute(DELETE_FLOOR_PLAN, SQLiteQueryParameter.Single("Id", deletedItem.Id), connection);
                            }

                            foreach (var deletedTable in request.DeletedFloorPlanTables)
                            {
                                c.Execute(DELETE_PLAN_TABLE, SQLiteQueryParameter.Single("Id", deletedTable.Id), connection);
                            }

                            // Nothing is stored until this commit. If the commit itself throws,
                            // the catch block still rolls back and resets the ids.
                            transaction.Commit();
                        }
                        catch (System.Exception ex)
                        {
                            logger.Error(ex);

                            // The rollback has its own try, so a rollback error is only logged and
                            // the original exception still reaches the caller.
                            try
                            {
                                transaction.Rollback();
                            }
                            catch (System.Exception error)
                            {
                                logger.Error("Error occured while trying to rollback transaction", error);
                            }

                            // Runs after the rollback, so the request objects again match the
                            // database: every id assigned in this call returns to null.
                            foreach (var reset in resetInsertedIds)
                            {
                                reset();
                            }

                            // The bare throw rethrows the original exception with its stack trace.
                            throw;
                        }
                    }
                }
            }
        }
    }
}
