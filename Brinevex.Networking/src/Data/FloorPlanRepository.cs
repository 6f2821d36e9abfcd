/*
 * Loads floor plans with their tables and saves a batch of changes to them inside one SQL
 * transaction. All runs a single left-joined query and lets the floor plan extractor build plans
 * from the flat rows. Save walks the request's plans, inserting those without an Id and updating
 * the rest, then inserts or updates each plan's tables under that plan's Id, and finally runs the
 * deletes. Any failure is logged, rolled back, the Ids handed out during the attempt are cleared,
 * and the exception is rethrown.
 */
using Brinevex.Common.Logging;
using Brinevex.Data;
using Brinevex.Networking.Data.RowMappers;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace Brinevex.Networking.Data
{
    public class FloorPlanRepository : EntityRepository<FloorPlan>
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A plan with three tables comes back as three rows repeating its Id, Name and Color, and
        /// a plan with no tables as one row whose T columns are null.
        /// </summary>
        private static readonly string SELECT_ALL = "SELECT P.Id, P.Name, T.Id, T.Name, T.PositionX, T.PositionY, T.Width, T.Height, T.IsRound, P.Color FROM FloorPlan P LEFT JOIN FloorPlanTable T ON P.Id = T.FloorPlanId";
        /// <summary>
        /// OUTPUT INSERTED.[Id] returns the new identity as a one-row result, which Save assigns to
        /// the entity's Id.
        /// </summary>
        private static readonly string INSERT_FLOOR_PLAN = "INSERT INTO FloorPlan (Name, Color) OUTPUT INSERTED.[Id] VALUES (@Name, @Color)";
        private static readonly string UPDATE_FLOOR_PLAN = "UPDATE FloorPlan SET Name=@Name, Color=@Color WHERE Id=@id";
        private static readonly string DELETE_FLOOR_PLAN = "DELETE FROM FloorPlan WHERE Id=@id";

        private static readonly string INSERT_PLAN_TABLE = "INSERT INTO FloorPlanTable (FloorPlanId, Name, PositionX, PositionY, Width, Height, IsRound) OUTPUT INSERTED.[Id] VALUES (@FloorPlanId, @Name, @PositionX, @PositionY, @Width, @Height, @IsRound)";
        private static readonly string UPDATE_PLAN_TABLE = "UPDATE FloorPlanTable SET Name=@Name, PositionX=@PositionX, PositionY=@PositionY, Width=@Width, Height=@Height, IsRound=@IsRound WHERE Id=@Id";
        private static readonly string DELETE_PLAN_TABLE = "DELETE FROM FloorPlanTable WHERE Id=@Id";

        private static readonly FloorPlanExtractor floorPlanExtractor = new FloorPlanExtractor();

        public override IEnumerable<FloorPlan> All()
        {
            return base.GetList(SELECT_ALL, floorPlanExtractor);
        }

        public void Save(FloorPlanUpdateRequest request)
        {
            using (var connector = new Connector())
            {
                using (var conn = new SqlConnection(Connector.ConnectionString))
                {
                    conn.Open();

                    using (var tran = conn.BeginTransaction())
                    {
                        // Keys given to new plans and tables are cleared again if the save rolls
                        // back, so a retry inserts them anew.
                        var newPlans = request.FloorPlans.Where(x => x.Id == null).ToList();
                        // Both lists are built before any insert, because afterwards the new
                        // entities no longer have a null Id and could not be told apart from
                        // existing ones.
                        var newTables = request.FloorPlans.SelectMany(x => x.Items).Where(x => x.Id == null).ToList();

                        try
                        {
                            foreach (var entity in request.FloorPlans)
                            {
                                if (entity.Id == null)
                                {
                                    // This insert runs in the same transaction as the other
                                    // statements in this method.
                                    entity.Id = connector.SelectValue<int>(INSERT_FLOOR_PLAN, new List<QueryParameter> { new QueryParameter("Name", entity.Name), new QueryParameter("Color", entity.Color) }, null, tran);
                                }
                                else
                                {
                                    connector.Execute(UPDATE_FLOOR_PLAN, new[] { new QueryParameter("Id", entity.Id), new QueryParameter("Name", entity.Name), new QueryParameter("Color", entity.Color) }, tran);
                                }

                                // Tables are saved after their plan so that a newly inserted plan
                                // already has its generated Id to use as FloorPlanId.
                                foreach (var table in entity.Items)
                                {
                                    // IsRound is sent as 1 or 0, and this one list serves both the
                                    // insert and the update of the table.
                                    var parameters = new List<QueryParameter>
                                        {
                                            new QueryParameter("FloorPlanId", entity.Id),
                                            new QueryParameter("Name", table.Name),
                                            new QueryParameter("PositionX", table.X),
                                            new QueryParameter("PositionY", table.Y),
                                            new QueryParameter("Width", table.Width),
                                            new QueryParameter("Height", table.Height),
                                           new QueryParameter("IsRound", table.IsRound?1:0)
                                        };

                                    if (table.Id == null)
                                    {
                                        table.Id = connector.SelectValue<int>(INSERT_PLAN_TABLE, parameters, null, tran);
                                    }
                                    else
                                    {
                                        // Only the update needs Id, since the insert statement has
                                        // no @Id parameter.
                                        parameters.Insert(0, new QueryParameter("Id", table.Id));

                                        connector.Execute(UPDATE_PLAN_TABLE, parameters, tran);
                                    }
                                }
                            }

                            // Deletes run last, after every insert and update, within the same
                            // transaction.
                            foreach (var planEntity in request.DeletedFloorPlans)
                            {
                                connector.Execute(DELETE_FLOOR_PLAN, QueryParameter.Single("Id", planEntity.Id), tran);
                            }

                            foreach (var tableEntity in request.DeletedFloorPlanTables)
                            {
                                connector.Execute(DELETE_PLAN_TABLE, QueryParameter.Single("Id", tableEntity.Id), tran);
                            }

                            // None of the statements above persist unless this commit is reached,
                            // which happens only when every one of them succeeded.
                            tran.Commit();
                        }
                        catch (System.Exception ex)
                        {
                            logger.Error(ex);

                            try
                            {
                                // Rollback can itself fail, for instance on a broken connection;
                                // that error is only logged, so the exception that caused the
                                // failure is the one rethrown.
                                tran.Rollback();
                            }
                            catch (System.Exception exRb)
                            {
                                logger.Error("Error occured while trying to rollback transaction", exRb);
                            }

                            newPlans.ForEach(x => x.Id = null);
                            newTables.ForEach(x => x.Id = null);

                            // A bare throw rethrows the original exception with its stack trace,
                            // after the Ids have been reset.
                            throw;
                        }
                    }
                }
            }
        }
    }
}
