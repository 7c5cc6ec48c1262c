/*
 * Exercises the query layer over a seeded SQLite lab database: JSON, OData URL, fetch and suggest
 * query definitions, adapter entity operations, the dataset query runner and the OData V3 service.
 * LabData builds the fixture once per test. It saves entities through the TestDatabase, adds
 * project links and access rows through an EF context, and then loads view columns into the shared
 * model. Each test creates and disposes its own LabData, so no data is shared between tests.
 * Queries run either as the admin, when no user is passed, or as the non-admin user U1. Row access
 * therefore comes only from department membership and project grants, since every experiment is
 * owned by U9.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess;
using Oblatec.Core.DataAccess.Adapters;
using Oblatec.Core.DataAccess.OData;
using Oblatec.Core.DataAccess.Queries;
using Oblatec.Core.DataAccess.Queries.Definitions;
using Oblatec.Core.Infrastructure;
using Oblatec.Core.Settings;
using Oblatec.Modules.DataUpload;
using Xunit;

namespace Oblatec.Tests
{
    /// <summary>
    /// Experiments E1 (department D1), E2 (D2) and E3 (D2, shared to project Alpha, which the user
    /// U1 of D1 may read), with the view columns loaded as a host does at start.
    /// </summary>
    public sealed class LabData : IDisposable
    {
        public TestDatabase Db { get; } = TestDatabase.Create();
        public CurrentUser User { get; } = new CurrentUser { ID = "U1", DepartmentID = "D1" };
        /// <summary>
        /// Maps each saved entity's name to the ID the save assigned. It is filled in the
        /// constructor, and tests use it to refer to rows by name.
        /// </summary>
        public Dictionary<string, string> IDs { get; } = new Dictionary<string, string>();

        public LabData()
        {
            // Keys are unquoted and strings single-quoted, which JObject parsing accepts. The two
            // samples differ in posRow (5 and 1), which the OData filters rely on.
            var saved = Db.Save(@"{ entities: [
                { eClass: 'Project', name: 'Alpha' },
                { eClass: 'Experiment', name: 'E1', departmentID: 'D1', studyNo: 'ST-1', userID: 'U9' },
                { eClass: 'Experiment', name: 'E2', departmentID: 'D2', studyNo: 'ST-2', userID: 'U9' },
                { eClass: 'Experiment', name: 'E3', departmentID: 'D2', studyNo: 'ST-3', userID: 'U9' },
                { eClass: 'Sample', name: 'S1', departmentID: 'D1', format: 'Tube', posRow: 5, userID: 'U9' },
                { eClass: 'Sample', name: 'S2', departmentID: 'D1', format: 'Tube', posRow: 1, userID: 'U9' } ] }");
            // The indexer overwrites, so if a name were ever saved twice, the last entity would
            // win.
            foreach (var entity in saved) IDs[entity.Value<string>("Name")] = entity.ID;

            using (var context = Db.Manager().CreateEFContext())
            {
                // Linking E3 to Alpha and granting U1 Read on Alpha gives U1 read-only access to
                // E3 despite its other department. Both rows are committed by one SaveChanges.
                context.ExperimentProjects.Add(new Experiment_Project { ProjectID = IDs["Alpha"], EntityID = IDs["E3"] });
                context.ProjectAccessMatrix.Add(new ProjectAccessMatrix { ProjectID = IDs["Alpha"], UserID = "U1", AccessType = "Read" });
                context.SaveChanges();
            }
            // This runs after all seeding. It copies the column lists of the database's views into
            // the shared model that every later query uses.
            using (var adapter = Db.Manager().CreateAdapter())
                Db.Model.UpdateViewColumns(adapter.LoadDatabaseViews());
        }

        /// <summary>
        /// A null user falls back to the admin. Every call opens a new adapter that the caller must
        /// dispose.
        /// </summary>
        public IDatabaseAdapter Adapter(CurrentUser user = null) => Db.Manager(user ?? Db.Admin).CreateAdapter();

        public QueryResult Query(QueryDefinition query, CurrentUser user = null)
        {
            // The adapter is disposed before the result is used, so QueryResult must stand on its
            // own once returned.
            using (var adapter = Adapter(user))
                return adapter.ExecuteQueryDefinition(query);
        }

        public static List<KeyValuePair<string, StringValues>> Url(params string[] pairs)
        {
            // Arguments are taken two at a time as key and value. An odd trailing argument is
            // dropped by the integer division, for example three arguments give one pair.
            return Enumerable.Range(0, pairs.Length / 2).Select(i => new KeyValuePair<string, StringValues>(pairs[2 * i], pairs[2 * i + 1])).ToList();
        }

        public void Dispose() => Db.Dispose();
    }

    public class QueryTests
    {
        static Dictionary<string, string> AccessByName(QueryResult result)
        {
            // ToDictionary throws on duplicate names, which also asserts that each name occurs
            // once.
            return result.Rows.ToDictionary(r => r.Value<string>("name"), r => r.Value<string>("accessType"));
        }

        [Fact]
        public void JsonQueriesApplyRowLevelSecurityPagingAndTotal()
        {
            using (var data = new LabData())
            {
                // The admin query sorts by name and fetches 2, giving E1 and E2. Total still
                // counts all three matches, so it is computed before paging.
                var all = data.Query(new QueryFromJSON(data.Db.Model, "Experiment", JObject.Parse("{ fetch: 2, sortings: [ { field: 'name' } ] }"), null));
                Assert.Equal(new[] { "E1", "E2" }, all.Rows.Select(r => r.Value<string>("name")));
                Assert.Equal(3, all.Total);
                Assert.All(all.Rows, r => Assert.Equal("Write", r.Value<string>("accessType")));

                // U1 reaches E1 through its department and E3 through Alpha, so Total is 2.
                // Skipping 1 of the sorted pair leaves E3.
                var mine = data.Query(new QueryFromJSON(data.Db.Model, "Experiment", JObject.Parse("{ fetch: 1, offset: 1, sortings: [ { field: 'name' } ] }"), null), data.User);
                Assert.Equal("E3", mine.Rows.Single().Value<string>("name"));
                Assert.Equal(2, mine.Total);
                // A null JSON query means no filters and no paging. The resulting access map shows
                // department rows as Write and project-shared rows as Read.
                var access = AccessByName(data.Query(new QueryFromJSON(data.Db.Model, "Experiment", null, null), data.User));
                Assert.Equal(new Dictionary<string, string> { { "E1", "Write" }, { "E3", "Read" } }, access);

                var filtered = data.Query(new QueryFromJSON(data.Db.Model, "Experiment", JObject.Parse("{ filters: [ { field: 'studyNo', op: 'eq', value: 'ST-3' } ] }"), null), data.User);
                Assert.Equal("E3", filtered.Rows.Single().Value<string>("name"));
                // Setting XRefType while no XRef rows exist still counts all three experiments.
                Assert.Equal(3, data.Query(new QueryFromJSON(data.Db.Model, "Experiment", null, null) { XRefType = "Uses" }).Total);
                // Validation happens in the constructor: one unknown field makes it throw even
                // though the other filter is valid.
                Assert.Throws<UserMessageException>(() => new QueryFromJSON(data.Db.Model, "Experiment", JObject.Parse("{ filters: [ { field: 'name', value: 'E1' }, { field: 'nothing', value: 'x' } ] }"), null));
            }
        }

        [Fact]
        public void RedactedRowsShowOnlyAlwaysVisibleColumns()
        {
            using (var data = new LabData())
            {
                // With IncludeRedacted, U1 also gets E2, which it cannot access. The row is marked
                // None, keeps its name and id, and drops other fields such as studyNo.
                var rows = data.Query(new QueryFromJSON(data.Db.Model, "Experiment", null, null) { IncludeRedacted = true }, data.User).Rows;
                var e2 = rows.Single(r => r.Value<string>("id") == data.IDs["E2"]);
                Assert.Equal("None", e2.Value<string>("accessType"));
                Assert.Equal("E2", e2.Value<string>("name"));
                Assert.Null(e2.Value("studyNo"));
                Assert.Equal("ST-1", rows.Single(r => r.Value<string>("name") == "E1").Value<string>("studyNo"));
            }
        }

        [Fact]
        public void AdminOnlyViewsAndTablesRefuseOthers()
        {
            using (var data = new LabData())
            {
                // Audit trail views and the XRef table refuse a non-admin with NOT_AUTHORIZED
                // instead of returning an empty result.
                var refusal = Assert.Throws<UserMessageException>(() => data.Query(new QueryFromJSON(data.Db.Model, "AuditTrailExperiments", null, null), data.User));
                Assert.Equal(ErrorCode.NOT_AUTHORIZED, refusal.Code);
                Assert.Equal(ErrorCode.NOT_AUTHORIZED, Assert.Throws<UserMessageException>(() => data.Query(new QueryFromJSON(data.Db.Model, "XRef", null, null), data.User)).Code);

                // The three experiment inserts give three audit rows, and no XRef rows exist yet.
                Assert.Equal(3, data.Query(new QueryFromJSON(data.Db.Model, "AuditTrailExperiments", null, null)).Total);
                Assert.Equal(0, data.Query(new QueryFromJSON(data.Db.Model, "XRef", null, null)).Total);

                // Projects are read by admins and by the data managers of each project.
                data.Db.Save("{ entities: [ { eClass: 'Project', name: 'Beta' } ] }");
                using (var context = data.Db.Manager().CreateEFContext())
                {
                    // Data manager rights for DM are scoped to Alpha through this row. Beta, saved
                    // just above, gets none.
                    context.RoleAccessMatrix.Add(new RoleAccessMatrix { Role = UserRole.DATA_MANAGER, UserID = "DM", ProjectID = data.IDs["Alpha"] });
                    context.SaveChanges();
                }
                // The user carries the DATA_MANAGER role without a project. The project
                // restriction comes only from the RoleAccessMatrix row.
                var dataManager = new CurrentUser { ID = "DM", DepartmentID = "D1", Roles = { new User.RoleScope { Role = UserRole.DATA_MANAGER } } };
                Func<CurrentUser, IEnumerable<string>> projects = user => data.Query(new QueryFromJSON(data.Db.Model, "Project", null, null), user).Rows.Select(r => r.Value<string>("name"));
                // U1's Read grant on Alpha does not make projects visible to it. The admin's order
                // is not fixed, so the names are sorted before comparing.
                Assert.Empty(projects(data.User));
                Assert.Equal(new[] { "Alpha" }, projects(dataManager));
                Assert.Equal(new[] { "Alpha", "Beta" }, projects(data.Db.Admin).OrderBy(n => n));
            }
        }

        [Fact]
        public void ODataUrlQueriesFilterSortSelectAndPage()
        {
            using (var data = new LabData())
            {
                var model = data.Db.Model;
                // URL filters use the PascalCase property names, while result rows use camelCase
                // keys.
                Assert.Equal("S1", data.Query(new QueryFromODataURL(model, "Sample", LabData.Url("$filter", "PosRow eq 5"))).Rows.Single().Value<string>("name"));
                Assert.Equal("S2", data.Query(new QueryFromODataURL(model, "Sample", LabData.Url("$filter", "Name eq 'S2'"))).Rows.Single().Value<string>("name"));
                Assert.Single(data.Query(new QueryFromODataURL(model, "Sample", LabData.Url("$filter", "ID eq '" + data.IDs["S1"] + "'"))).Rows);
                Assert.Equal(2, data.Query(new QueryFromODataURL(model, "Experiment", LabData.Url("$filter", "Name in ('E1', 'E3')"))).Total);
                Assert.Equal("E3", data.Query(new QueryFromODataURL(model, "Experiment", LabData.Url("$filter", "contains(StudyNo, '3')"))).Rows.Single().Value<string>("name"));
                // StudyNo neq 'ST-1' removes E1 and Name neq 'E3' removes E3, leaving E2.
                Assert.Equal("E2", data.Query(new QueryFromODataURL(model, "Experiment", LabData.Url("$filter", "StudyNo neq 'ST-1' and Name neq 'E3'"))).Rows.Single().Value<string>("name"));

                // Descending by name gives E3, E2, E1, and skipping one and taking one gives E2.
                // Total still reports all 3. $select keeps only the listed fields, so departmentID
                // is absent.
                var page = data.Query(new QueryFromODataURL(model, "Experiment", LabData.Url("$orderby", "Name desc", "$top", "1", "$skip", "1", "$select", "Name,StudyNo")));
                Assert.Equal(3, page.Total);
                Assert.Equal("ST-2", page.Rows.Single().Value<string>("studyNo"));
                Assert.DoesNotContain("departmentID", page.Rows.Single().Keys);
            }
        }

        [Fact]
        public void SuggestAndFetchQueriesFindTheEntity()
        {
            using (var data = new LabData())
            {
                // The class name is given in lowercase and still resolves. Fetching an entity U1
                // cannot access returns it marked None rather than failing.
                Assert.Equal("None", data.Query(new QueryFetchEntity(data.Db.Model, "experiment", data.IDs["E2"]), data.User).Rows.Single().Value<string>("accessType"));
                var fetched = data.Query(new QueryFetchEntity(data.Db.Model, "experiment", data.IDs["E1"]), data.User).Rows.Single();
                Assert.Equal("Write", fetched.Value<string>("accessType"));

                // Suggestions are distinct values: D1 and D2 give a Total of 2, and $top 1 returns
                // only D1.
                var departments = data.Query(new QuerySuggestFieldValues(data.Db.Model, "Experiment", "DepartmentID", null, LabData.Url("$top", "1")));
                Assert.Equal("D1", departments.Rows.Single().Value<string>("value"));
                Assert.Equal(2, departments.Total);
                // U1 may write E1 and only read E3; their owner is suggested once.
                Assert.Equal("U9", data.Query(new QuerySuggestFieldValues(data.Db.Model, "Experiment", "UserID"), data.User).Rows.Single().Value<string>("value"));

                // The thread points at Alpha, so Alpha becomes a suggested ProjectID.
                data.Db.Save("{ entities: [ { eClass: 'MessageThread', name: 'T', subjectID: 'X', subjectClass: 'Y', projectID: '" + data.IDs["Alpha"] + "' } ] }");
                // The search text "lph" matches inside the project's name. Each suggestion row
                // carries the ID as value together with the display name.
                var projects = data.Query(new QuerySuggestFieldValues(data.Db.Model, "MessageThread", "ProjectID", "lph"));
                Assert.Equal(data.IDs["Alpha"], projects.Rows.Single().Value<string>("value"));
                Assert.Equal("Alpha", projects.Rows.Single().Value<string>("name"));
            }
        }

        [Fact]
        public void FetchEntityBringsItsRelationsAndDeletesAreAudited()
        {
            using (var data = new LabData())
            {
                var s1 = data.IDs["S1"];
                // Giving an existing ID updates S1 by attaching a base64 file, while the other
                // entities are inserted.
                var saved = data.Db.Save(@"{ entities: [
                    { eClass: 'Sample', name: 'S1a', format: 'Tube', parentID: '" + s1 + @"' },
                    { eClass: 'Step', id: '#step', name: 'Dilute', experimentID: '" + data.IDs["E1"] + @"' },
                    { eClass: 'AuditEvent', subjectID: '" + s1 + @"', subjectClass: 'Sample', report: 'Checked' },
                    { eClass: 'Sample', id: '" + s1 + @"', files: [ { name: 'a.txt', mediaType: 'text/plain', content: 'aGk=' } ] } ] }");
                // The "#step" id only links entities within the save, so the stored ID is read
                // back from the saved entities.
                var stepID = saved.Single(e => e.Table.Name == "Step").ID;
                using (var context = data.Db.Manager().CreateEFContext())
                {
                    // The step input makes S1 an input of the step, which appears below as
                    // "usedIn". The XRef adds a "Uses" link from E1 to S1.
                    context.StepInputs.Add(new StepInput { StepID = stepID, EntityID = s1, EntityClass = "Sample" });
                    context.XRefs.Add(new XRef { Type = "Uses", FromID = data.IDs["E1"], FromClass = "Experiment", ToID = s1, ToClass = "Sample" });
                    context.SaveChanges();
                }

                using (var adapter = data.Adapter(data.User))
                {
                    var entity = adapter.FetchEntity(s1, "Sample");
                    Assert.Equal("Write", entity.Value<string>("accessType"));
                    Assert.Equal("a.txt", entity.GetList("files").Single().Value<string>("name"));
                    Assert.Equal("Checked", entity.GetList("auditEvents").Single().Value<string>("report"));
                    Assert.Equal("Uses", entity.GetList("xRefs").Single().Value<string>("type"));
                    Assert.Equal(stepID, entity.GetList("usedIn").Single().Value<string>("id"));
                    Assert.Equal(data.IDs["S1"], entity.GetList("children").Single().Value<string>("parentID"));
                    // U1 may edit E1 through its department but not E3, which it can only read
                    // through Alpha.
                    Assert.True(adapter.CanEdit(data.IDs["E1"], "Experiment"));
                    Assert.False(adapter.CanEdit(data.IDs["E3"], "Experiment"));
                }

                using (var adapter = data.Adapter())
                {
                    adapter.DeleteEntity(data.IDs["E2"], "Experiment");
                    // SQLite returns the integer key as a long, which DeleteAssociatedRecord
                    // takes.
                    adapter.DeleteAssociatedRecord((long)data.Db.Scalar("SELECT ID FROM Core_XRef"), "XRef");
                    adapter.DeleteEntity(stepID, "Step");
                }
                var stepTrail = data.Query(new QueryFromJSON(data.Db.Model, "AuditTrailSteps", JObject.Parse("{ filters: [ { field: 'ID', value: '" + stepID + "' } ] }"), null));
                // The audit trail for the deleted step holds its insert and its delete. Sorting
                // removes any dependence on row order.
                Assert.Equal(new[] { "D", "I" }, stepTrail.Rows.Select(r => r.Value<string>("auditOp")).OrderBy(o => o));
                // The sum is 0 only when the XRef row and E2 are both gone.
                Assert.Equal(0, data.Db.Count("SELECT COUNT(*) FROM Core_XRef") + data.Db.Count("SELECT COUNT(*) FROM WFM_Experiment WHERE Name = 'E2'"));
                // The delete trigger records the admin as the modifying user.
                Assert.Equal("ADMIN", data.Db.Scalar("SELECT ModifiedBy FROM _Audit_Core_XRef WHERE AuditOp = 'D'"));
                var trail = data.Query(new QueryFromJSON(data.Db.Model, "AuditTrailExperiments", JObject.Parse("{ filters: [ { field: 'AuditOp', value: 'D' } ] }"), null)).Rows.Single();
                Assert.Equal(DateTime.UtcNow.Date, trail.Value<DateTime>("modifiedDate"));
            }
        }

        [Fact]
        public void EntityIndexSearchFindsNamesAndAttributes()
        {
            using (var data = new LabData())
            using (var adapter = data.Adapter())
            {
                Assert.Equal(data.IDs["S2"], adapter.ExecuteEntityIndexQuery("S2").Rows.Single().Value<string>("id"));
                // The search matches attribute values such as studyNo as well as names, and
                // reports each hit's class.
                var byStudy = adapter.ExecuteEntityIndexQuery("ST-3").Rows.Single();
                Assert.Equal(data.IDs["E3"], byStudy.Value<string>("id"));
                Assert.Equal("Experiment", byStudy.Value<string>("eClass"));
            }
        }

        [Fact]
        public void TraceabilityMatrixListsEachClaimPathOnce()
        {
            using (var db = TestDatabase.Create())
            {
                using (var context = db.Manager().CreateEFContext())
                {
                    // The entries form one chain URS → FS → DS through the FS2URS and DS2FS
                    // references.
                    context.ValEntries.AddRange(new ValEntry { ID = "XVE1", Name = "U", Type = "URSClaim" }, new ValEntry { ID = "XVE2", Name = "F", Type = "FSClaim" }, new ValEntry { ID = "XVE3", Name = "D", Type = "DSClaim" });
                    context.ValEntryRefs.AddRange(new ValEntryRef { ParentID = "XVE1", ChildID = "XVE2", Type = "FS2URS" }, new ValEntryRef { ParentID = "XVE2", ChildID = "XVE3", Type = "DS2FS" });
                    context.SaveChanges();
                }
                // group_concat joins rows with ';', so a bare "U F D" proves the chain gives
                // exactly one row. IFNULL would show a missing DS as "-".
                Assert.Equal("U F D", db.Scalar("SELECT group_concat(URSName || ' ' || FSName || ' ' || IFNULL(DSName, '-'), ';') FROM SciQu_V_ValTraceabilityMatrix"));
            }
        }

        [Fact]
        public void DatasetQueriesResolveScopesXRefsAndIncludes()
        {
            using (var data = new LabData())
            {
                var e1 = data.IDs["E1"];
                // The Discarded step checks that discarded rows are left out. The active step's
                // time series is reduced by the column operation.
                data.Db.Save(@"{ entities: [
                    { eClass: 'Step', name: 'Active', experimentID: '" + e1 + @"', attributes: { colTitles: [ 't', 'v' ], timeSeries: [ [ 0, 1.5 ], [ 1, 2.5 ] ] } },
                    { eClass: 'Step', name: 'Gone', status: 'Discarded', experimentID: '" + e1 + @"' },
                    { eClass: 'Note', name: 'N', subjectID: '" + e1 + @"', subjectClass: 'Experiment', content: 'done' } ] }");
                using (var context = data.Db.Manager().CreateEFContext())
                {
                    // Only the "Uses" link to S2 matches the nested xref query, and the "Other"
                    // link to S1 is ignored.
                    context.XRefs.Add(new XRef { Type = "Uses", FromID = e1, FromClass = "Experiment", ToID = data.IDs["S2"], ToClass = "Sample" });
                    context.XRefs.Add(new XRef { Type = "Other", FromID = e1, FromClass = "Experiment", ToID = data.IDs["S1"], ToClass = "Sample" });
                    context.SaveChanges();
                }

                // The runner works with U1's manager, so U1's access rules apply to every query in
                // the dataset.
                using (var runner = new DatasetQueryRunner(data.Db.Manager(data.User), data.Db.Model))
                {
                    // "$parent.id" refers to the enclosing experiment row. "$exp.id" refers to the
                    // result of the earlier alias, so the steps entry depends on exp being
                    // resolved first.
                    var result = runner.Execute(JArray.Parse(@"[
                        { alias: 'exp', eClass: 'Experiment', filters: [ { field: 'name', value: 'E1' } ], include: [ 'notes' ],
                          queries: [ { alias: 'used', eClass: 'Sample', xref: { from: '$parent.id', type: 'Uses' } } ] },
                        { collection: 'steps', eClass: 'Step', filters: [ { field: 'experimentID', value: '$exp.id' } ], operations: [ { field: 'attributes', columns: [ 'v' ] } ] } ]"));

                    // An alias yields a single entity, while a collection yields a list.
                    var exp = (DynamicEntity)result["exp"];
                    Assert.Equal("done", exp.GetList("notes").Single().Value<string>("content"));
                    // Nested query results are stored on the parent entity under "Detail", keyed
                    // by their alias.
                    var used = (DynamicEntity)((Dictionary<string, object>)exp["Detail"])["used"];
                    Assert.Equal("S2", used.Value<string>("name"));
                    var step = ((List<DynamicEntity>)result["steps"]).Single();
                    Assert.Equal("Active", step.Value<string>("name"));
                    // Keeping only column "v" reduces each row [t, v] to [v], so [0, 1.5] becomes
                    // [1.5].
                    Assert.Equal("[[1.5],[2.5]]", step.Value<JToken>("attributes")["timeSeries"].ToString(Newtonsoft.Json.Formatting.None));
                    Assert.Contains("Undefined alias: nope", Assert.Throws<UserMessageException>(() => runner.Execute(JArray.Parse("[ { collection: 'c', eClass: 'Step', filters: [ { field: 'id', value: '$nope.id' } ] } ]"))).Message);
                }
            }
        }

        [Fact]
        public void ODataServiceGivesMetadataFeedsAndSets()
        {
            using (var data = new LabData())
            {
                // The service is built on the admin manager, so no user filter applies.
                var service = new ODataV3Service(data.Db.Model, data.Db.Manager());
                Assert.Contains("<EntityType Name=\"StorageItem\">", service.GetMetadataEDMX());
                Assert.Contains(service.GetRoot().Value, v => (string)v["name"] == "StorageItem");
                var set = service.GetEntitySet("StorageItem", LabData.Url("$filter", "Name eq 'S1'"));
                Assert.Equal("S1", set.Value.Single()["Name"]);
                Assert.Contains("StorageItem", service.GetRootAtomFeed("http://localhost"));
                var feed = service.GetEntitySetAtomFeed("http://localhost", "StorageItem", LabData.Url("$orderby", "Name"));
                // A position above 0 shows S1 is present, and comparing positions checks the Name
                // ordering.
                Assert.True(feed.IndexOf(">S1<") > 0 && feed.IndexOf(">S1<") < feed.IndexOf(">S2<"));
                var sample = service.GetEntitySetAtomFeed("http://localhost", "Sample", LabData.Url("$filter", "Name eq 'S1'"));
                // Feed properties carry their EDM types. IsControl was not given when S1 was saved
                // and comes out false.
                Assert.Contains("<d:PosRow m:type=\"Edm.Int32\">5</d:PosRow>", sample);
                Assert.Contains("<d:IsControl m:type=\"Edm.Boolean\">false</d:IsControl>", sample);
            }
        }
    }
}
