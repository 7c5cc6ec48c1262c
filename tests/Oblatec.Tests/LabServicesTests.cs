/*
 * Tests the lab services against a fresh test database: request submission with its sample
 * payload, storage check-in and check-out, and attribute inheritance down a sample hierarchy.
 * Further tests cover file storage, ID reservation and the EF context's ID, audit and fetch
 * helpers. LabData and TestDatabase provide the database and are disposed at the end of each test,
 * and most results are checked by SQL on the tables rather than through the services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess;
using Oblatec.Core.DataAccess.Queries.Definitions;
using Oblatec.Core.Infrastructure;
using Oblatec.Modules.DataUpload;
using Oblatec.Modules.Files;
using Oblatec.Modules.PnS;
using Oblatec.Modules.Storage;
using Oblatec.Modules.WFM;
using Xunit;

namespace Oblatec.Tests
{
    public class LabServicesTests
    {
        [Fact]
        public void SubmittedRequestHoldsItsPayloadOfTubesAndWells()
        {
            using (var data = new LabData())
            {
                var service = new ServiceSubmitRequest(data.Db.Manager(), new UserAccessor(data.User));
                // The payload holds one loose tube and three wells on two plates named PA and PB;
                // "B7" and "C01" both parse, since Well allows leading zeros.
                var changes = (DataChanges)service.Execute(JObject.Parse(@"{
                    request: { inboxID: 'RI0001', description: 'pH please', type: 'Assay' },
                    note: 'urgent',
                    payload: { samples: [ { name: 'tube' }, { name: 'w1', plate: 'PA', well: 'B7' }, { name: 'w2', plate: 'PA', well: 'C01' }, { name: 'w3', plate: 'PB', well: 'A1' } ] } }"));

                var requestID = changes.NewEntities.First().ID;
                // A submitted request is stored with status Sent, not Initial.
                Assert.Equal("Sent", data.Db.Scalar("SELECT Status FROM WFM_Request WHERE ID = @p0", requestID));
                // The note becomes a Core_Note row whose subject is the request.
                Assert.Equal("urgent", data.Db.Scalar("SELECT Content FROM Core_Note WHERE SubjectID = @p0", requestID));
                // PA and PB become two new plates of 8 rows and 12 columns, the 96-well size in
                // PostProcessor's table.
                Assert.Equal(2, data.Db.Count("SELECT COUNT(*) FROM PnS_Plate WHERE NRows = 8 AND NCols = 12"));
                var plateA = (string)data.Db.Scalar("SELECT ID FROM PnS_Plate WHERE Name = 'PA'");
                // A well sample's ID comes from its plate's ID with the first letter replaced by
                // S, followed by the well in Well.Format form; plate P0001 and well B7 would give
                // S0001B07, with PosRow 2 and PosCol 7.
                Assert.Equal("S" + plateA.Substring(1) + "B07", data.Db.Scalar("SELECT ID FROM PnS_Sample WHERE Name = 'w1' AND PosRow = 2 AND PosCol = 7 AND Format = 'Well'"));

                using (var adapter = data.Db.Manager().CreateAdapter())
                    data.Db.Model.UpdateViewColumns(adapter.LoadDatabaseViews());
                // The model's view columns are loaded before RequestPayload is queried, and the
                // filter selects the new request.
                var payload = data.Query(new QueryFromJSON(data.Db.Model, "RequestPayload", JObject.Parse("{ filters: [ { field: 'requestID', value: '" + requestID + "' } ] }"), null));
                // All four samples, the tube and the wells alike, belong to the payload; sorting
                // by name makes the check independent of row order.
                Assert.Equal(new[] { "tube", "w1", "w2", "w3" }, payload.Rows.Select(r => r.Value<string>("name")).OrderBy(n => n));

                // A call without a request object fails with a user message.
                Assert.Throws<UserMessageException>(() => service.Execute(JObject.Parse("{ payload: { samples: [] } }")));
                // A well with no column number ("B") does not match Well's pattern, which gives a
                // UserMessageException.
                Assert.Throws<UserMessageException>(() => service.Execute(JObject.Parse("{ request: { inboxID: 'RI0001' }, payload: { samples: [ { plate: 'PC', well: 'B' } ] } }")));
            }
        }

        [Fact]
        public void CheckInAndOutMoveSamplesAndPlates()
        {
            using (var data = new LabData())
            {
                // The plate is saved through the JSON save path, and [0].ID is its new ID.
                var plate = data.Db.Save("{ entities: [ { eClass: 'Plate', name: 'P1', format: '96', departmentID: 'D1' } ] }")[0].ID;
                // The same two items, one sample and one plate, are used for both check-in and
                // check-out.
                var items = new JArray(new JObject { ["eClass"] = "Sample", ["id"] = data.IDs["S1"] }, new JObject { ["eClass"] = "Plate", ["id"] = plate });

                var checkIn = (DataChanges)new ServiceStorageCheckIn(data.Db.Manager(), new UserAccessor(data.User)).Execute(new JObject { ["locationID"] = "L0001", ["items"] = items });
                // Check-in sets LocationID on both the sample and the plate, so the two counts add
                // up to 2.
                Assert.Equal(2, data.Db.Count("SELECT COUNT(*) FROM PnS_Sample WHERE LocationID = 'L0001'") + data.Db.Count("SELECT COUNT(*) FROM PnS_Plate WHERE LocationID = 'L0001'"));
                // The check-in makes one transaction with one item row for each checked-in entity.
                Assert.Equal(2, data.Db.Count("SELECT COUNT(*) FROM PnS_StorageTcnItem WHERE TransactionID = @p0", checkIn.NewEntities.Single().ID));
                // No userID was passed to check-in, and the transaction's UserID is the calling
                // user U1.
                Assert.Equal("U1", data.Db.Scalar("SELECT UserID FROM PnS_StorageTransaction"));

                // Check-out takes a userID, U7 here, which becomes the transaction's user.
                var checkOut = (DataChanges)new ServiceStorageCheckOut(data.Db.Manager(), new UserAccessor(data.User)).Execute(new JObject { ["userID"] = "U7", ["items"] = items });
                // Check-out clears LocationID on both items.
                Assert.Equal(0, data.Db.Count("SELECT COUNT(*) FROM PnS_Sample WHERE LocationID IS NOT NULL") + data.Db.Count("SELECT COUNT(*) FROM PnS_Plate WHERE LocationID IS NOT NULL"));
                // The check-out transaction records L0001, the location the items left, with type
                // CheckOut.
                Assert.Equal("L0001", data.Db.Scalar("SELECT LocationID FROM PnS_StorageTransaction WHERE ID = @p0 AND Type = 'CheckOut' AND UserID = 'U7'", checkOut.NewEntities.Single().ID));
                // Check-in without locationID is a user error.
                Assert.Throws<UserMessageException>(() => new ServiceStorageCheckIn(data.Db.Manager(), new UserAccessor(data.User)).Execute(new JObject { ["items"] = items }));
                // An unknown sample ID throws InvalidOperationException, not a user message.
                Assert.Throws<InvalidOperationException>(() => new ServiceStorageCheckIn(data.Db.Manager(), new UserAccessor(data.User)).Execute(new JObject { ["locationID"] = "L0001", ["items"] = new JArray(new JObject { ["eClass"] = "Sample", ["id"] = "S9999" }) }));
            }
        }

        [Fact]
        public void SampleHierarchyTakesTheRootAttributes()
        {
            using (var data = new LabData())
            {
                var s1 = data.IDs["S1"];
                using (var context = data.Db.Manager().CreateEFContext())
                {
                    // The child and grandchild are written straight through the EF context. The
                    // child has its own key "own" and a pH that the root will override, while the
                    // grandchild has no attributes at all.
                    context.AddRows(new object[] {
                        new Sample { ID = "S0100", Name = "child", ParentID = s1, Format = "Tube", Attributes = "{\"pH\":7,\"own\":1}" },
                        new Sample { ID = "S0101", Name = "grandchild", ParentID = "S0100", Format = "Tube" } });
                    context.SaveChanges();
                }
                // Runs as admin and gives new attributes to the root only.
                new ServiceUpdateSampleHierarchy(data.Db.Manager(), new UserAccessor(data.Db.Admin)).Execute(new List<ServiceUpdateSampleHierarchy.RootSample> {
                    new ServiceUpdateSampleHierarchy.RootSample { ID = s1, Attributes = new Dictionary<string, object> { { "pH", 5 }, { "batch", "B1" } } } });

                // The root's Attributes become exactly the given dictionary.
                Assert.Equal("{\"pH\":5,\"batch\":\"B1\"}", data.Db.Scalar("SELECT Attributes FROM PnS_Sample WHERE ID = @p0", s1));
                // The child merges the two: {pH:7,own:1} with {pH:5,batch:B1} gives
                // {pH:5,own:1,batch:B1}. The root's pH replaces the child's in place, "own" stays,
                // and "batch" is appended.
                Assert.Equal("{\"pH\":5,\"own\":1,\"batch\":\"B1\"}", data.Db.Scalar("SELECT Attributes FROM PnS_Sample WHERE ID = 'S0100'"));
                // The grandchild, which had no attributes, gets the root's set, so the update
                // reaches the second level too.
                Assert.Equal("{\"pH\":5,\"batch\":\"B1\"}", data.Db.Scalar("SELECT Attributes FROM PnS_Sample WHERE ID = 'S0101'"));

                var child = new Sample { Name = "", Attributes = "{\"a\":1}", IsControl = false };
                // The child's empty Name, unset BatchID and false IsControl take the parent's
                // values. In Attributes the child keeps its own "a" at 1 and gains the missing
                // "b".
                Sample.TransferInheritedProperties(child, new Sample { ID = "X", Name = "Parent", BatchID = "B1", IsControl = true, Attributes = "{\"a\":2,\"b\":3}" });
                Assert.Equal(("Parent", "B1", true), (child.Name, child.BatchID, child.IsControl));
                Assert.Equal(3, (int)JObject.Parse(child.Attributes)["b"]);
                Assert.Equal(1, (int)JObject.Parse(child.Attributes)["a"]);
            }
        }

        [Fact]
        public void FilesAreStoredAndReadBackAsTextOrBinary()
        {
            using (var db = TestDatabase.Create())
            using (var context = db.Manager().CreateEFContext())
            {
                var files = new FileManager(context);
                // Create and then AddToStorage make the file and keep its content; here the
                // content is three UTF-8 bytes, so Size is 3.
                var text = files.AddToStorage(files.Create(new File { Name = "a.csv", MediaType = "text/csv", SubjectClass = "Sample", SubjectID = "S1", Content = System.Text.Encoding.UTF8.GetBytes("x;y") }));
                var binary = files.AddToStorage(files.Create(new File { Name = "b.png", MediaType = "image/png", SubjectClass = "Sample", SubjectID = "S1", Content = new byte[] { 0, 255, 7 } }));
                context.SaveChanges();

                Assert.Equal(3, text.Size);
                // A text/csv file's content is stored with IsBinary 0, in the Core_FileContent row
                // found by the file's ExternalID.
                Assert.Equal(0, db.Count("SELECT IsBinary FROM Core_FileContent WHERE ID = @p0", text.ExternalID));
                Assert.Equal("x;y", System.Text.Encoding.UTF8.GetString(files.Get(text.ID).Content));
                // A new context reads the binary bytes back unchanged, so the result does not come
                // from the first context's tracked objects.
                Assert.Equal(new byte[] { 0, 255, 7 }, new FileManager(db.Manager().CreateEFContext()).Get(binary.ID).Content);
                // Passing true to Get leaves Content null.
                Assert.Null(new FileManager(db.Manager().CreateEFContext()).Get(binary.ID, true).Content);

                // AddToStorage checks MediaType, SubjectClass and SubjectID, and each missing one
                // gives its own ErrorCode.
                Assert.Equal(ErrorCode.FileMediaTypeNotSet, Assert.Throws<UserMessageException>(() => files.AddToStorage(new File { SubjectClass = "Sample", SubjectID = "S1" })).Code);
                Assert.Equal(ErrorCode.FileSubjectClassNotSet, Assert.Throws<UserMessageException>(() => files.AddToStorage(new File { MediaType = "text/plain", SubjectID = "S1" })).Code);
                Assert.Equal(ErrorCode.FileSubjectIDNotSet, Assert.Throws<UserMessageException>(() => files.AddToStorage(new File { MediaType = "text/plain", SubjectClass = "Sample" })).Code);
                // An unknown file ID gives NotFound.
                Assert.Equal(ErrorCode.NotFound, Assert.Throws<UserMessageException>(() => files.Get("F9999")).Code);
            }
        }

        [Fact]
        public void ReservedIDsAreConsecutiveAndNeverShared()
        {
            using (var db = TestDatabase.Create())
            {
                // Keys are first paired with sequence names, and CreateIDs then reserves all of
                // them in one call.
                var ids = new CreateIDManager();
                ids.Add("a", "SampleID");
                ids.Add("b", "SampleID");
                ids.Add("n", "NoteID");
                ids.CreateIDs(db.Manager());
                // The two SampleID keys get consecutive numbers, while NoteID counts on its own
                // sequence; each starts at 1 on a new database and is padded to four digits.
                Assert.Equal(("S0001", "S0002", "N0001"), (ids.GetID("a"), ids.GetID("b"), ids.GetID("n")));
                // Asking for a key that was never added throws.
                Assert.Throws<Exception>(() => ids.GetID("c"));

                // Four tasks run at once, each reserving 25 IDs with a new manager and adapter per
                // ID, all against the same database.
                var parallel = Enumerable.Range(0, 4).Select(_ => Task.Run(() =>
                {
                    var mine = new List<string>();
                    for (int i = 0; i < 25; i++)
                    {
                        var manager = new CreateIDManager();
                        manager.Add("x", "SampleID");
                        using (var adapter = db.Manager().CreateAdapter())
                            manager.CreateIDs(adapter);
                        mine.Add(manager.GetID("x"));
                    }
                    return mine;
                })).ToArray();
                var all = parallel.SelectMany(t => t.Result).ToList();
                // All 100 IDs are distinct, so no two concurrent reservations received the same
                // number.
                Assert.Equal(100, all.Distinct().Count());
                // S0001 and S0002 from above plus the 100 parallel IDs use numbers 1 to 102, so
                // NextValue is 103.
                Assert.Equal(103, db.Count("SELECT NextValue FROM Core_Sequence WHERE ID = 'SampleID'"));
            }
        }

        [Fact]
        public void ContextCreatesIDsAuditsAndFetches()
        {
            using (var db = TestDatabase.Create())
            {
                using (var context = db.Manager().CreateEFContext())
                {
                    // CreateID<Plate> takes the first PlateID, P0001, so the plate saved next gets
                    // P0002.
                    Assert.Equal("P0001", context.CreateID<Plate>());
                    // CreateID by sequence name and by entity type draw from the same PlateID
                    // sequence; the note's subject is the plate P0002.
                    context.AddRows(new object[] { new Plate { ID = context.CreateID("PlateID"), Name = "P2", Format = "96" }, new Note { ID = context.CreateID<Note>(), SubjectClass = "Plate", SubjectID = "P0002" } });
                    context.SaveChanges();
                }
                using (var context = db.Manager(new CurrentUser { ID = "U5", DepartmentID = "D5" }).CreateEFContext())
                {
                    var plate = (Plate)context.FetchEntity("Plate", "P0002");
                    // Fields left unset are filled in: CreatedBy and DepartmentID come from the
                    // first context's user, not from U5, with Status Initial, Type Other and
                    // Version 0.
                    Assert.Equal(("ADMIN", "D1", "Initial", "Other", 0), (plate.CreatedBy, plate.DepartmentID, plate.Status, plate.Type, plate.Version));
                    plate.Barcode = "BC";
                    // Saving as U5 sets ModifiedBy to U5 and raises Version from 0 to 1.
                    context.SaveChanges();
                    // Fetching the plate's ID under the class "project" throws.
                    Assert.Throws<Exception>(() => context.FetchEntity("project", "P0002"));
                }
                Assert.Equal(("U5", 1L), ((string)db.Scalar("SELECT ModifiedBy FROM PnS_Plate"), db.Count("SELECT Version FROM PnS_Plate")));
                // Two PlateIDs were taken, P0001 and P0002, so the next value is 3.
                Assert.Equal(3, db.Count("SELECT NextValue FROM Core_Sequence WHERE ID = 'PlateID'"));
                Assert.Equal("N0001", db.Scalar("SELECT ID FROM Core_Note"));
            }
        }
    }
}
