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
        public Dictionary<string, string> IDs { get; } = new Dictionary<string, string>();

        public LabData()
        {
            var saved = new ServiceSaveEntities(Db.Manager(), Db.Model, new UserAccessor(Db.Admin), new SettingsRepository(Db.Settings())).Save(JObject.Parse(@"{ entities: [
                { eClass: 'Project', name: 'Alpha' },
                { eClass: 'Experiment', name: 'E1', departmentID: 'D1', studyNo: 'ST-1', userID: 'U9' },
                { eClass: 'Experiment', name: 'E2', departmentID: 'D2', studyNo: 'ST-2', userID: 'U9' },
                { eClass: 'Experiment', name: 'E3', departmentID: 'D2', studyNo: 'ST-3', userID: 'U9' },
                { eClass: 'Sample', name: 'S1', departmentID: 'D1', format: 'Tube', posRow: 5, userID: 'U9' },
                { eClass: 'Sample', name: 'S2', departmentID: 'D1', format: 'Tube', posRow: 1, userID: 'U9' } ] }"));
            foreach (var entity in saved) IDs[entity.Value<string>("Name")] = entity.ID;

            using (var context = Db.Manager().CreateEFContext())
            {
                context.ExperimentProjects.Add(new Experiment_Project { ProjectID = IDs["Alpha"], EntityID = IDs["E3"] });
                context.ProjectAccessMatrix.Add(new ProjectAccessMatrix { ProjectID = IDs["Alpha"], UserID = "U1", AccessType = "Read" });
                context.SaveChanges();
            }
            using (var adapter = Db.Manager().CreateAdapter())
                Db.Model.UpdateViewColumns(adapter.LoadDatabaseViews());
        }

        public IDatabaseAdapter Adapter(CurrentUser user = null) => Db.Manager(user ?? Db.Admin).CreateAdapter();

        public QueryResult Query(QueryDefinition query, CurrentUser user = null)
        {
            using (var adapter = Adapter(user))
                return adapter.ExecuteQueryDefinition(query);
        }

        public static List<KeyValuePair<string, StringValues>> Url(params string[] pairs)
        {
            return Enumerable.Range(0, pairs.Length / 2).Select(i => new KeyValuePair<string, StringValues>(pairs[2 * i], pairs[2 * i + 1])).ToList();
        }

        public void Dispose() => Db.Dispose();
    }

    public class QueryTests
    {
        static Dictionary<string, string> AccessByName(QueryResult result)
        {
            return result.Rows.ToDictionary(r => r.Value<string>("name"), r => r.Value<string>("accessType"));
        }

        [Fact]
        public void JsonQueriesApplyRowLevelSecurityPagingAndTotal()
        {
            using (var data = new LabData())
            {
                var all = data.Query(new QueryFromJSON(data.Db.Model, "Experiment", JObject.Parse("{ fetch: 2, sortings: [ { field: 'name' } ] }"), null));
                Assert.Equal(new[] { "E1", "E2" }, all.Rows.Select(r => r.Value<string>("name")));
                Assert.Equal(3, all.Total);
                Assert.All(all.Rows, r => Assert.Equal("Write", r.Value<string>("accessType")));

                var mine = data.Query(new QueryFromJSON(data.Db.Model, "Experiment", JObject.Parse("{ fetch: 1 }"), null), data.User);
                Assert.Equal(2, mine.Total);
                var access = AccessByName(data.Query(new QueryFromJSON(data.Db.Model, "Experiment", null, null), data.User));
                Assert.Equal(new Dictionary<string, string> { { "E1", "Write" }, { "E3", "Read" } }, access);

                var filtered = data.Query(new QueryFromJSON(data.Db.Model, "Experiment", JObject.Parse("{ filters: [ { field: 'studyNo', operator: 'eq', value: 'ST-3' } ] }"), null), data.User);
                Assert.Equal("E3", filtered.Rows.Single().Value<string>("name"));
            }
        }

        [Fact]
        public void RedactedRowsShowOnlyAlwaysVisibleColumns()
        {
            using (var data = new LabData())
            {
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
                var refusal = Assert.Throws<UserMessageException>(() => data.Query(new QueryFromJSON(data.Db.Model, "AuditTrailExperiments", null, null), data.User));
                Assert.Equal(ErrorCode.NOT_AUTHORIZED, refusal.Code);
                Assert.Equal(ErrorCode.NOT_AUTHORIZED, Assert.Throws<UserMessageException>(() => data.Query(new QueryFromJSON(data.Db.Model, "XRef", null, null), data.User)).Code);

                Assert.Equal(3, data.Query(new QueryFromJSON(data.Db.Model, "AuditTrailExperiments", null, null)).Total);
                Assert.Equal(0, data.Query(new QueryFromJSON(data.Db.Model, "XRef", null, null)).Total);
                Assert.True(data.Query(new QueryFromJSON(data.Db.Model, "Sequence", null, null)).Total > 50);
            }
        }

        [Fact]
        public void ODataUrlQueriesFilterSortSelectAndPage()
        {
            using (var data = new LabData())
            {
                var model = data.Db.Model;
                Assert.Equal("S1", data.Query(new QueryFromODataURL(model, "Sample", LabData.Url("$filter", "PosRow eq 5"))).Rows.Single().Value<string>("name"));
                Assert.Equal("S2", data.Query(new QueryFromODataURL(model, "Sample", LabData.Url("$filter", "Name eq 'S2'"))).Rows.Single().Value<string>("name"));
                Assert.Single(data.Query(new QueryFromODataURL(model, "Sample", LabData.Url("$filter", "ID eq '" + data.IDs["S1"] + "'"))).Rows);
                Assert.Equal(2, data.Query(new QueryFromODataURL(model, "Experiment", LabData.Url("$filter", "Name in ('E1', 'E3')"))).Total);
                Assert.Equal("E3", data.Query(new QueryFromODataURL(model, "Experiment", LabData.Url("$filter", "contains(StudyNo, '3')"))).Rows.Single().Value<string>("name"));
                Assert.Equal("E2", data.Query(new QueryFromODataURL(model, "Experiment", LabData.Url("$filter", "StudyNo neq 'ST-1' and Name neq 'E3'"))).Rows.Single().Value<string>("name"));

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
                data.Query(new QueryFetchEntity(data.Db.Model, "experiment", data.IDs["E2"]), data.User);
                var fetched = data.Query(new QueryFetchEntity(data.Db.Model, "experiment", data.IDs["E1"]), data.User).Rows.Single();
                Assert.Equal("Write", fetched.Value<string>("accessType"));

                var departments = data.Query(new QuerySuggestFieldValues(data.Db.Model, "Experiment", "DepartmentID", "2"));
                Assert.Equal("D2", departments.Rows.Single().Value<string>("value"));

                new ServiceSaveEntities(data.Db.Manager(), data.Db.Model, new UserAccessor(data.Db.Admin), new SettingsRepository(data.Db.Settings()))
                    .Save(JObject.Parse("{ entities: [ { eClass: 'MessageThread', name: 'T', subjectID: 'X', subjectClass: 'Y', projectID: '" + data.IDs["Alpha"] + "' } ] }"));
                var projects = data.Query(new QuerySuggestFieldValues(data.Db.Model, "MessageThread", "ProjectID", "lph"));
                Assert.Equal(data.IDs["Alpha"], projects.Rows.Single().Value<string>("value"));
                Assert.Equal("Alpha", projects.Rows.Single().Value<string>("name"));
            }
        }
    }
}
