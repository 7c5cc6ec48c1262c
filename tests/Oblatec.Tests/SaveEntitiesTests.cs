/*
 * Runs the entity-save path end to end against a fresh SQLite database for each test. Each test
 * builds a JSON payload, passes it through TestDatabase.Save, and reads the stored rows back with
 * raw SQL through Scalar and Count. The cases cover several things: aliases and lookups that link
 * entities within one payload, embedded files, optimistic version checks with required audit
 * events, and rule violations that must reject a payload. They also cover column defaults, the
 * demo setup, and the table and group resets. Each test disposes its database, so no rows carry
 * over from one test to the next.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.Infrastructure;
using Oblatec.Core.Settings;
using Oblatec.Demo.AssayDM;
using Oblatec.Demo.DemoManager;
using Oblatec.DbUp.Commands;
using Oblatec.Modules.DataUpload;
using Xunit;

namespace Oblatec.Tests
{
    public class SaveEntitiesTests
    {
        [Fact]
        public void SavesEntitiesWithAliasesLookupsAndFiles()
        {
            using (var db = TestDatabase.Create())
            {
                // The project is saved in its own earlier call, so the '#alpha' lookup and the
                // '?Alpha' reference in the next payload resolve against a stored row.
                db.Save(@"{ entities: [ { eClass: 'Project', name: 'Alpha' } ] }");
                // The entities' id fields define the aliases '#exp' and '#thread'. The Message
                // refers to '#thread' before the MessageThread that defines it appears. The
                // lookups section binds '#alpha', and '?Alpha' resolves by matching the stored
                // project.
                var saved = db.Save(@"{
                    lookups: [ { alias: '#alpha', eClass: 'Project', name: 'Alpha' } ],
                    entities: [
                        { eClass: 'Experiment', id: '#exp', name: 'Exp A', studyNo: 'ST-1' },
                        { eClass: 'Step', name: 'Step 1', experimentID: '#exp' },
                        { eClass: 'Message', name: 'M1', threadID: '#thread', subjectID: '#exp', subjectClass: 'Experiment', projectID: '?Alpha' },
                        { eClass: 'MessageThread', id: '#thread', name: 'T1', subjectID: '#exp', subjectClass: 'Experiment', projectID: '#alpha' },
                        { eClass: 'Plate', name: 'P1', format: '96' },
                        { eClass: 'Sample', name: 'S1', format: 'Tube', files: [ { name: 'a.txt', mediaType: 'text/plain', content: 'aGVsbG8=' } ], idAlias: 'fs2' }
                    ] }");

                // The generated experiment ID replaces the '#exp' alias. The test expects it to
                // start with "EX".
                var experimentID = (string)db.Scalar("SELECT ID FROM WFM_Experiment");
                Assert.StartsWith("EX", experimentID);
                Assert.Equal(experimentID, db.Scalar("SELECT ExperimentID FROM WFM_Step"));
                var projectID = db.Scalar("SELECT ID FROM MD_Project");
                Assert.Equal(projectID, db.Scalar("SELECT ProjectID FROM Core_Message"));
                Assert.Equal(projectID, db.Scalar("SELECT ProjectID FROM Core_MessageThread"));
                Assert.Equal(db.Scalar("SELECT ID FROM Core_MessageThread"), db.Scalar("SELECT ThreadID FROM Core_Message"));
                // The count of 7 is the six listed entities plus the File entity made from the
                // Sample's files array. The project saved in the first call is not part of this
                // result.
                Assert.Equal(7, saved.Count);
                // The test expects format '96' to give 8 rows by 12 columns (8 × 12 = 96), and
                // expects Barcode to default to the plate's own ID.
                Assert.Equal(db.Scalar("SELECT ID FROM PnS_Plate"), db.Scalar("SELECT Barcode FROM PnS_Plate WHERE NRows = 8 AND NCols = 12"));

                // The embedded file comes back as an entity of its own, tied to its sample through
                // SubjectID rather than through the sample's alias.
                var file = saved.Single(e => e.Table.Name == "File");
                Assert.Equal(db.Scalar("SELECT ID FROM PnS_Sample"), file.Value<string>("SubjectID"));
                // Reads the file back through FileManager on an EF context over the same database
                // file and compares the stored bytes, taken as UTF-8, with the expected text.
                using (var context = db.Manager().CreateEFContext())
                    Assert.Equal("hello", System.Text.Encoding.UTF8.GetString(new Oblatec.Modules.Files.FileManager(context).Get(file.ID).Content));
            }
        }
        [Fact]
        public void UpdatesCheckTheVersionAndAuditEvents()
        {
            using (var db = TestDatabase.Create())
            {
                var id = db.Save(@"{ entities: [ { eClass: 'Experiment', name: 'Exp A' } ] }")[0].ID;

                // The interpolated string doubles the braces so the JSON keeps them. Version 0 is
                // the value a freshly inserted row carries.
                db.Save($"{{ entities: [ {{ eClass: 'Experiment', id: '{id}', version: 0, studyNo: 'ST-2' }} ] }}");
                Assert.Equal("ST-2", db.Scalar("SELECT StudyNo FROM WFM_Experiment"));
                // Count converts the scalar to a long, so this checks that Version went from 0 to
                // 1. It does not count rows.
                Assert.Equal(1, db.Count("SELECT Version FROM WFM_Experiment"));

                // Sending version 0 again after the update moved it to 1 is refused. The message
                // reports the stored value first, then the sent one.
                var stale = Assert.Throws<UserMessageException>(() => db.Save($"{{ entities: [ {{ eClass: 'Experiment', id: '{id}', version: 0, studyNo: 'ST-3' }} ] }}"));
                Assert.Contains("version does not match: 1 != 0", stale.Message);

                // Changing approved without an audit event in the same entity is refused, even
                // with the current version.
                var unaudited = Assert.Throws<UserMessageException>(() => db.Save($"{{ entities: [ {{ eClass: 'Experiment', id: '{id}', version: 1, approved: true }} ] }}"));
                Assert.Contains("missing an AuditEvent", unaudited.Message);

                // The auditEvents array gives the required event. The test expects it stored in
                // Log_AuditEvent against the experiment's ID and class.
                db.Save($"{{ entities: [ {{ eClass: 'Experiment', id: '{id}', version: 1, approved: true, auditEvents: [ {{ report: 'Approved after review' }} ] }} ] }}");
                Assert.Equal(1, db.Count("SELECT Approved FROM WFM_Experiment"));
                Assert.Equal(id, db.Scalar("SELECT SubjectID FROM Log_AuditEvent WHERE SubjectClass = 'Experiment' AND Report = 'Approved after review'"));
            }
        }

        [Fact]
        public void RefusesWhatTheRulesForbid()
        {
            using (var db = TestDatabase.Create())
            {
                // A user without IsAdmin, used to show that inserting a Project needs an admin.
                var user = new CurrentUser { ID = "U0001", DepartmentID = "D1" };
                Assert.Contains("Only Admins", Assert.Throws<UserMessageException>(() => db.Save(@"{ entities: [ { eClass: 'Project', name: 'P' } ] }", user)).Message);
                // User entities are refused on insert through this path even for the admin.
                // UsersTests updates a User through Save only with an existing ID.
                Assert.Contains("cannot be inserted", Assert.Throws<UserMessageException>(() => db.Save(@"{ entities: [ { eClass: 'User', name: 'Bob' } ] }")).Message);
                Assert.Contains("could not find matching entity", Assert.Throws<UserMessageException>(() => db.Save(@"{ entities: [ { eClass: 'Message', name: 'M', threadID: '?None', subjectID: 'X', subjectClass: 'Y' } ] }")).Message);
                // Two identical threads are stored on purpose, so the name lookup in the next
                // payload matches both.
                db.Save(@"{ entities: [ { eClass: 'MessageThread', name: 'T', subjectID: 'X', subjectClass: 'Y' }, { eClass: 'MessageThread', name: 'T', subjectID: 'X', subjectClass: 'Y' } ] }");
                Assert.Contains("more than one entity matches", Assert.Throws<UserMessageException>(() => db.Save(@"{ lookups: [ { alias: '#t', eClass: 'MessageThread', name: 'T' } ], entities: [ { eClass: 'Message', name: 'M', threadID: '#t', subjectID: 'X', subjectClass: 'Y' } ] }")).Message);
                // A barcode of 51 characters exceeds the Barcode column's limit.
                Assert.Contains("too large: Barcode", Assert.Throws<UserMessageException>(() => db.Save(@"{ entities: [ { eClass: 'Sample', name: 'S', format: 'Tube', barcode: '" + new string('1', 51) + @"' } ] }")).Message);
                // The payload leaves out subjectClass, which the Note table does not allow to be
                // NULL.
                Assert.Contains("NULL not allowed in the following field(s): SubjectClass", Assert.Throws<UserMessageException>(() => db.Save(@"{ entities: [ { eClass: 'Note', name: 'N', subjectID: 'X' } ] }")).Message);
                Assert.Contains("alias must start with a '#'", Assert.Throws<UserMessageException>(() => db.Save(@"{ lookups: [ { alias: 't', eClass: 'MessageThread', name: 'T' } ], entities: [] }")).Message);
                // Reusing '#n' as the id of a second entity in one payload is refused, though each
                // Note would be valid alone.
                Assert.Contains("has been used twice", Assert.Throws<UserMessageException>(() => db.Save(@"{ entities: [ { eClass: 'Note', id: '#n', subjectID: 'X', subjectClass: 'Y' }, { eClass: 'Note', id: '#n', subjectID: 'X', subjectClass: 'Y' } ] }")).Message);
                // None of the refused payloads above left a Note row, including the
                // duplicate-alias one whose first Note was valid.
                Assert.Equal(0, db.Count("SELECT COUNT(*) FROM Core_Note"));
            }
        }

        [Fact]
        public void NotNullDefaultsFillFieldsLeftOutOrNull()
        {
            // Constructed without Create, so the schema is not built yet and the model can be
            // changed first.
            using (var db = new TestDatabase())
            {
                var note = db.Model.FindTable("Note");
                // Adds a Topic column whose DefaultValue is the SQL literal 'n/a'.
                note.Columns.Add(new Datamodel.Column(note, "Topic", "NVARCHAR(50)", false, false, false) { DefaultValue = "'n/a'" });
                // Builds the schema from the changed model, so the new column exists in the file.
                new NewDbCommand(db.Options(db.Model)).Execute();
                db.Save(@"{ entities: [ { eClass: 'Note', name: 'A', subjectID: 'X', subjectClass: 'Y' }, { eClass: 'Note', name: 'B', subjectID: 'X', subjectClass: 'Y', topic: null } ] }");
                // Both notes get the default: A, which omits topic, and B, which sends null.
                Assert.Equal(2, db.Count("SELECT COUNT(*) FROM Core_Note WHERE Topic = 'n/a'"));
            }
        }

        [Fact]
        public void DemoSetupSavesInboxesMethodsAndFieldsThatTheResetEmpties()
        {
            using (var db = TestDatabase.Create())
            {
                IDemoSetup setup = new DemoSetupAssayDM();
                // Runs the demo setup as the admin against this database.
                setup.InitializeDatabase(db.Manager(), db.Model, null, new UserAccessor(db.Admin), new SettingsRepository(db.Settings()));
                Assert.Equal(3, db.Count("SELECT COUNT(*) FROM WFM_RequestInbox"));
                Assert.Equal(2, db.Count("SELECT COUNT(*) FROM WFM_Method"));
                Assert.Equal(4, db.Count("SELECT COUNT(*) FROM WFM_Field f JOIN WFM_Method m ON m.ID = f.SubjectID WHERE m.Name = 'ActivityAssayHZY'"));
                // Each field's stored LabelRegex must match the column header text paired with it
                // here.
                foreach (var (field, header) in new[] { ("HalfLife_S", "Half Life (S)"), ("Solubility", "Solubility"), ("Precipitate", "Precipitate") })
                    Assert.Matches((string)db.Scalar("SELECT LabelRegex FROM WFM_Field WHERE Name = @p0", field), header);

                var reset = new ServiceResetDatabase(db.Manager(), new UserAccessor(db.Admin), db.Settings(), db.Model);
                // The table names are given in mixed case ("wfm_method" next to "Core_Sequence").
                reset.ResetFullTables(new System.Collections.Generic.List<string> { "wfm_method", "Core_Sequence" });
                Assert.Equal(0, db.Count("SELECT COUNT(*) FROM WFM_Method"));
                // After the method reset, 9 field rows remain, so ResetFullTables does not remove
                // fields along with their methods.
                Assert.Equal(9, db.Count("SELECT COUNT(*) FROM WFM_Field"));
                // The MethodID row of Core_Sequence is still present after the reset, with
                // NextValue 3.
                Assert.Equal(3, db.Count("SELECT NextValue FROM Core_Sequence WHERE ID = 'MethodID'"));

                // Resetting the "wfm" group empties inboxes, fields and the _Audit_WFM_Field audit
                // table. The sum of three non-negative counts is zero only if each count is zero.
                reset.ResetGroups(new System.Collections.Generic.List<string> { "wfm" });
                Assert.Equal(0, db.Count("SELECT COUNT(*) FROM WFM_RequestInbox") + db.Count("SELECT COUNT(*) FROM WFM_Field") + db.Count("SELECT COUNT(*) FROM _Audit_WFM_Field"));
            }
        }
    }
}
