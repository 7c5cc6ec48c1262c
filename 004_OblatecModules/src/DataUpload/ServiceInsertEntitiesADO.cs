/*
 * Times six ways of inserting the same kind of test row into the AppMS_ResultMSQuantity table and
 * records each duration in milliseconds in a public property. Execute first deletes every row
 * whose ID starts with X, which covers all IDs these tests write, then runs bulk copy, four
 * ADO.NET statement variants on one adapter, and Entity Framework, in that order. Each test method
 * takes a start time, does its inserts, and stores the elapsed time. The timing properties are the
 * only state the tests share, and they hold meaningful values only after Execute has run.
 */
using Oblatec.Core.Infrastructure;
using Oblatec.Core.Registry;
using System;
using System.Collections.Generic;
using Oblatec.Core.DataAccess.Managers;
using System.Linq;
using Oblatec.Core.DataAccess.Adapters;
using System.Data.SqlClient;
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.DataAccess;

namespace Oblatec.Modules.DataUpload
{
    public class ServiceInsertEntitiesADO
    {
        /// <summary>
        /// Source of both the raw adapters used by the bulk copy and ADO.NET tests and the Entity
        /// Framework context used by TestEF.
        /// </summary>
        private readonly IDataAccessManager _dam;
        private readonly Oblatec.Core.DataAccess.Model.Datamodel _model;
        private readonly IoCFactory _ioc;
        private readonly CurrentUser _currentUser;
        

        public ServiceInsertEntitiesADO(IDataAccessManager dam, Datamodel model, IoCFactory ioc, ICurrentUserAccessor currentUserAccessor)
        {
            _dam = dam;
            _model = model;
            _ioc = ioc;
            _currentUser = currentUserAccessor.CurrentUser;
        }

        /// <summary>
        /// Streams nEntities rows to the table through SqlBulkCopy and stores the elapsed time,
        /// adapter creation included, in BCPMS.
        /// </summary>
        void TestBCP(int nEntities)
        {
            var t1 = DateTime.Now;
            using (var adapter = _dam.CreateAdapter())
            {
                // The cast requires the adapter's connection to be a SqlConnection; any other
                // connection type throws InvalidCastException here.
                using (var sbc = new SqlBulkCopy((SqlConnection)adapter.Connection))
                {
                    var dt = new System.Data.DataTable();
                    dt.Columns.Add("ID", typeof(string));
                    dt.Columns.Add("Version", typeof(int));
                    dt.Columns.Add("SortIndex", typeof(int));
                    dt.Columns.Add("CreatedDate", typeof(DateTime));
                    dt.Columns.Add("CreatedUtc", typeof(DateTime));
                    dt.Columns.Add("CreatedBy", typeof(String));
                    dt.Columns.Add("ModifiedDate", typeof(DateTime));
                    dt.Columns.Add("ModifiedUtc", typeof(DateTime));
                    dt.Columns.Add("ModifiedBy", typeof(String));
                    dt.Columns.Add("Name", typeof(String));
                    dt.Columns.Add("Status", typeof(String));
                    dt.Columns.Add("Type", typeof(String));
                    dt.Columns.Add("HitID", typeof(string));
                    dt.Columns.Add("SampleID", typeof(String));
                    dt.Columns.Add("ResultSetID", typeof(String));

                    // Row IDs run XBCP0, XBCP1, and so on, so they do not overlap the IDs written
                    // by the other tests.
                    for (int i = 0; i < nEntities; i++)
                    {
                        dt.Rows.Add(new object[] {
                        "XBCP" + i, 0, 0, DateTime.Now, DateTime.Now, "TPB", DateTime.Now, DateTime.Now, "TPB",
                        "X", "Initial", "X", "Bogus", "Bogus", "Bogus"});
                    }

                    sbc.DestinationTableName = "dbo.AppMS_ResultMSQuantity";
                    // SqlBulkCopy maps columns by ordinal when no mappings are given, so these
                    // name mappings let the DataTable's column order differ from the table's.
                    sbc.ColumnMappings.Add("ID", "ID");
                    sbc.ColumnMappings.Add("Version", "Version");
                    sbc.ColumnMappings.Add("SortIndex", "SortIndex");
                    sbc.ColumnMappings.Add("CreatedDate", "CreatedDate");
                    sbc.ColumnMappings.Add("CreatedUtc", "CreatedUtc");
                    sbc.ColumnMappings.Add("CreatedBy", "CreatedBy");
                    sbc.ColumnMappings.Add("ModifiedDate", "ModifiedDate");
                    sbc.ColumnMappings.Add("ModifiedUtc", "ModifiedUtc");
                    sbc.ColumnMappings.Add("ModifiedBy", "ModifiedBy");
                    sbc.ColumnMappings.Add("Name", "Name");
                    sbc.ColumnMappings.Add("Status", "Status");
                    sbc.ColumnMappings.Add("Type", "Type");
                    sbc.ColumnMappings.Add("HitID", "HitID");
                    sbc.ColumnMappings.Add("SampleID", "SampleID");
                    sbc.ColumnMappings.Add("ResultSetID", "ResultSetID");
                    sbc.WriteToServer(dt);
                }
            }
            BCPMS = (int)(DateTime.Now - t1).TotalMilliseconds;
        }
        /// <summary>
        /// Adds nEntities entities to the context and writes them with a single SaveChanges call;
        /// properties that are not set keep their defaults. The time, context creation included,
        /// goes to EFMS.
        /// </summary>
        void TestEF(int nEntities)
        {
            var t1 = DateTime.Now;
            using (var context = _dam.CreateEFContext())
            {
                for (int i = 0; i < nEntities; i++)
                {
                    context.ResultMSQuantities.Add(new Oblatec.Core.DataAccess.ResultMSQuantity()
                    {
                        ID = "XEF" + i,
                        ResultSetID = "A",
                        HitID = "A",
                        SampleID = "A",
                        Type = "Bogus",
                        Status = "Bogus"
                    });
                }
                context.SaveChanges();
            }
            EFMS = (int)(DateTime.Now - t1).TotalMilliseconds;
        }

        /// <summary>
        /// Runs four insert strategies in separate transactions on one adapter, each timed from
        /// after adapter creation.
        /// </summary>
        void TestADO_NET_Stmt(int nEntities)
        {
            var baseInsert = @"INSERT INTO AppMS_ResultMSQuantity 
(ID, 
Version, 
SortIndex, 
CreatedDate,
CreatedUtc,  
CreatedBy, 
ModifiedDate,
ModifiedUtc, 
ModifiedBy,  
Name, 
Status, 
Type, 
HitID, 
SampleID, 
ResultSetID) VALUES";
            using (var adapter = _dam.CreateAdapter())
            {
                var t1 = DateTime.Now;
                // One INSERT per row with the values inlined as literals, all inside one
                // transaction.
                adapter.BeginTransaction();
                for (int i = 0; i < nEntities; i++)
                {
                    adapter.ExecuteNonQuery(
                        baseInsert + $@"(
'XADOM{i}',
0,
0,
'2018-08-19',
'2018-08-19',
'TBP',
'2018-08-19',
'2018-08-19',
'TBP',
'X',
'Initial',
'X',
'Bogus',
'Bogus',
'Bogus'
)"
);
                }
                adapter.CommitTransaction();
                ADONETMS_Multiple = (int)(DateTime.Now - t1).TotalMilliseconds;

                t1 = DateTime.Now;
                adapter.BeginTransaction();
                for (int i = 0; i < nEntities; i++)
                {
                    // The list alternates parameter names and values: fifteen pairs, one for each
                    // column in baseInsert.
                    var dbArgs = new List<object>()
                    {
                        "@c1",$@"XADOMP{i}",
                        "@c2",0,
                        "@c3", 0,
                        "@c4", DateTime.Now,
                        "@c5", DateTime.UtcNow,
                        "@c6","TBP",
                        "@c7", DateTime.Now,
                        "@c8", DateTime.UtcNow,
                        "@c9","TBP",
                        "@c10","X",
                        "@c11","Initial",
                        "@c12","X",
                        "@c13","Bogus",
                        "@c14","Bogus",
                        "@c15","Bogus"
                    };
                    adapter.ExecuteNonQuery(
                        baseInsert + "(@c1,@c2,@c3,@c4,@c5,@c6,@c7,@c8,@c9,@c10,@c11,@c12,@c13,@c14,@c15)",
                        dbArgs.ToArray());
                }
                adapter.CommitTransaction();
                ADONETMS_Multiple_Parameters = (int)(DateTime.Now - t1).TotalMilliseconds;

                // Multi-row literal INSERTs of up to 1000 rows each, which is SQL Server's row
                // limit for a VALUES list.
                t1 = DateTime.Now;
                adapter.BeginTransaction();
                var step = 1000;
                for (int j = 0; j < nEntities; j += step)
                {
                    // Shortens the last batch: with nEntities 2500, j takes the values 0, 1000 and
                    // 2000, giving batches of 1000, 1000 and 500 rows.
                    var batchSize = j + step > nEntities ? nEntities - j : step;

                    // Range starts at j, so the numbers in the IDs keep rising across batches
                    // rather than restarting at zero for each batch.
                    var vals = Enumerable.Range(j, batchSize).Select(i => $@"
(
'XADOS{i}',
0,
0,
'2018-08-19',
'2018-08-19',
'TBP',
'2018-08-19',
'2018-08-19',
'TBP',
'X',
'Initial',
'X',
'Bogus',
'Bogus',
'Bogus'
)");
                    // Each batch becomes one statement: baseInsert followed by the row tuples
                    // joined with commas.
                    adapter.ExecuteNonQuery(baseInsert + string.Join(",", vals));
                }
                adapter.CommitTransaction();
                ADONETMS_Single = (int)(DateTime.Now - t1).TotalMilliseconds;

                t1 = DateTime.Now;
                adapter.BeginTransaction();
                // 132 rows times 15 parameters is 1980 parameters per statement, below SQL
                // Server's limit of 2100 parameters per command.
                step = 132;
                for (int j = 0; j < nEntities; j += step)
                {
                    var dbArgs = new List<object>();
                    // Caps the batch at nEntities: with nEntities 300, the batches cover rows 0 to
                    // 131, 132 to 263 and 264 to 299.
                    var endIndex = j + step > nEntities ? nEntities : step + j;
                    var vals = new List<string>();
                    for (int i = j; i < endIndex; i++)
                    {
                        // Parameter names carry the row index, as in @c1x5, so they stay unique
                        // within the multi-row statement.
                        dbArgs.AddRange(new List<object>()
                        {
                            $"@c1x{i}",$@"XADOSP{i}",
                            $"@c2x{i}",0,
                            $"@c3x{i}", 0,
                            $"@c4x{i}", DateTime.Now,
                            $"@c5x{i}", DateTime.UtcNow,
                            $"@c6x{i}", "TBP",
                            $"@c7x{i}", DateTime.Now,
                            $"@c8x{i}", DateTime.UtcNow,
                            $"@c9x{i}", "TBP",
                            $"@c10x{i}","X",
                            $"@c11x{i}","Initial",
                            $"@c12x{i}","X",
                            $"@c13x{i}","Bogus",
                            $"@c14x{i}","Bogus",
                            $"@c15x{i}","Bogus"
                        });
                        // This tuple names the same indexed parameters that were just added to
                        // dbArgs, so each value list matches its arguments.
                        vals.Add($"(@c1x{i},@c2x{i},@c3x{i},@c4x{i},@c5x{i},@c6x{i},@c7x{i},@c8x{i},@c9x{i},@c10x{i},@c11x{i},@c12x{i},@c13x{i},@c14x{i},@c15x{i})");
                    }
                    adapter.ExecuteNonQuery(baseInsert + string.Join(",", vals.ToArray()),
                        dbArgs.ToArray());
                }
                adapter.CommitTransaction();
                ADONETMS_Single_Parameters = (int)(DateTime.Now - t1).TotalMilliseconds;
            }
        }

        /// <summary>
        /// Milliseconds taken by TestEF, truncated to an int.
        /// </summary>
        public int EFMS { get; set; }
        /// <summary>
        /// This is never assigned and stays 0.
        /// </summary>
        public int  ADONETMS { get; set; }
        /// <summary>
        /// Milliseconds for one literal INSERT per row.
        /// </summary>
        public int ADONETMS_Multiple { get; private set; }
        /// <summary>
        /// Milliseconds for the literal multi-row INSERTs of up to 1000 rows.
        /// </summary>
        public int ADONETMS_Single { get; private set; }
        /// <summary>
        /// Milliseconds for the SqlBulkCopy load.
        /// </summary>
        public int BCPMS { get; private set; }
        /// <summary>
        /// Milliseconds for the parameterized multi-row INSERTs of up to 132 rows.
        /// </summary>
        public int ADONETMS_Single_Parameters { get; private set; }
        /// <summary>
        /// Milliseconds for one parameterized INSERT per row.
        /// </summary>
        public int ADONETMS_Multiple_Parameters { get; private set; }

        /// <summary>
        /// Each test after this one writes nEntities rows, so one call adds six times nEntities
        /// rows, and all of them are removed by the next call.
        /// </summary>
        public void Execute(int nEntities)
        {
            using (var adapter = _dam.CreateAdapter())
            {
                // Runs on its own adapter, which is disposed before the tests begin, so the
                // deletion is not part of any measured time.
                adapter.ExecuteNonQuery("DELETE FROM AppMS_ResultMSQuantity WHERE ID LIKE 'X%'");
            }
            TestBCP(nEntities);            
            TestADO_NET_Stmt(nEntities);
            TestEF(nEntities);
        }
    }
}
