using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess;
using Oblatec.Core.DataAccess.Queries.Definitions;
using Oblatec.Core.Events;
using Oblatec.Core.Events.Handlers;
using Oblatec.Core.Infrastructure;
using Oblatec.Core.Infrastructure.Messaging;
using Oblatec.Core.Infrastructure.UserManagement;
using Oblatec.Core.Settings;
using Oblatec.Modules.Manager;
using Oblatec.Stubs;
using Rebus.Activation;
using Rebus.Config;
using Rebus.Transport.InMem;
using Xunit;

namespace Oblatec.Tests
{
    public class UsersTests
    {
        static OblatecUserManager Users(TestDatabase db, CurrentUser user = null)
        {
            // Each call gets its own MemoryCache, so two managers never share cached users. Only
            // ClearCache, Refresh or a new manager brings in rows written outside a manager.
            return new OblatecUserManager(new MemoryCache(new MemoryCacheOptions()), db.Manager(user), new UserAccessor(user ?? db.Admin));
        }

        static CurrentUser AsCurrent(User user)
        {
            // Copies from the stored user the fields that the role and project managers check for
            // permission.
            return new CurrentUser { ID = user.ID, DepartmentID = user.DepartmentID, IsAdmin = user.IsAdmin, Roles = user.RolesMatrix };
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static string[] WaitForFiles(string folder, int count)
        {
            // Polls up to 100 times at 100 ms, about 10 seconds, until the folder holds count
            // files. It then returns whatever is there, so callers assert the count. If the folder
            // never appears, GetFiles throws.
            for (int i = 0; i < 100 && (!Directory.Exists(folder) || Directory.GetFiles(folder).Length < count); i++)
                Thread.Sleep(100);
            // Files are sorted by name and returned as text.
            return Directory.GetFiles(folder).OrderBy(f => f).Select(System.IO.File.ReadAllText).ToArray();
        }

        [Fact]
        public void UserManagerCreatesUpdatesAndCachesUsers()
        {
            using (var db = TestDatabase.Create())
            {
                var users = Users(db);
                Assert.True(users.BootstrapAdmin("Admin@Lab.example").IsAdmin);
                // On a fresh database, the other tests call BootstrapAdmin(null) without error.
                // Here an admin already exists, and the call is refused.
                Assert.Throws<UserMessageException>(() => users.BootstrapAdmin(null));

                users.Create(new User { ID = "u1", Email = "Ann@Lab.example", Name = "Ann", DepartmentID = "d2", IsActive = true });
                // Giving a CustomerID makes the user a customer, and the IsAdmin flag sent with it
                // is dropped.
                var customer = users.Create(new User { ID = "c1", Email = "carl@customer.example", Name = "Carl", CustomerID = "CU1", IsAdmin = true, IsActive = true });
                Assert.Equal(User.TYPE_CUSTOMER, customer.Type);
                Assert.False(customer.IsAdmin);
                // The department given as "d2" is stored as "D2", as IDs are upper-cased; this is
                // why later calls can use "U1" for the user created as "u1".
                Assert.Equal(1, db.Count("SELECT COUNT(*) FROM MD_Department WHERE ID = 'D2'"));
                // The email differs from an existing one only in case and is still taken as a
                // duplicate.
                Assert.Equal(ErrorCode.E00007, Assert.Throws<UserMessageException>(() => users.Create(new User { ID = "u2", Email = "ann@lab.example" })).Code);

                // Updating to an email another user already holds is refused with a separate code.
                Assert.Equal(ErrorCode.E00008, Assert.Throws<UserMessageException>(() => users.Update(new User { ID = "U1", Name = "Ann", Email = "carl@customer.example" })).Code);
                users.Update(new User { ID = "c1", Name = "Carl", Alias = "cc", IsActive = true });
                // Alias clashes are checked without regard to case: "CC" collides with "cc".
                Assert.Equal(ErrorCode.E00014, Assert.Throws<UserMessageException>(() => users.Update(new User { ID = "U1", Name = "Ann", Alias = "CC" })).Code);
                using (var context = db.Manager().CreateEFContext())
                {
                    // Written straight through EF, so the manager's cache does not see it until
                    // Refresh.
                    context.DeptAccessMatrix.Add(new DeptAccessMatrix { UserID = "U1", DepartmentID = "D2", AccessType = "Write" });
                    context.SaveChanges();
                }
                Assert.Single(users.Refresh("U1").DeptAccessMatrix);
                // Moving the user to another department clears the department access rows, as the
                // next line expects.
                users.Update(new User { ID = "u1", Name = "Ann B", DepartmentID = "d3", IsAdmin = true, IsActive = true });
                Assert.Empty(users.Get("U1").DeptAccessMatrix);
                // Runs through a second manager with its own cache, acting as U1 with no IsAdmin
                // on the CurrentUser.
                Users(db, new CurrentUser { ID = "U1", DepartmentID = "D3" }).Update(new User { ID = "C1", Name = "Carl", IsActive = false });

                using (var context = db.Manager().CreateEFContext())
                {
                    context.RoleAccessMatrix.Add(new RoleAccessMatrix { Role = UserRole.DATA_MANAGER, UserID = "U1", ProjectID = "P1" });
                    context.DeptAccessMatrix.Add(new DeptAccessMatrix { UserID = "U1", DepartmentID = "D9", AccessType = "Read" });
                    context.ProjectAccessMatrix.Add(new ProjectAccessMatrix { ProjectID = "P9", DepartmentID = "D9", AccessType = "Read" });
                    context.SaveChanges();
                }
                // Get still answers from the cache, so the role row written just above is not seen
                // yet.
                Assert.Empty(users.Get("u1").RolesMatrix);
                // Refresh reloads from the database and shows the new role with its project.
                Assert.Equal(new[] { "P1" }, users.Refresh("U1").RolesMatrix.Single().ProjectIDs);

                // Dropping the cache makes the following reads load from the database.
                // GetFromEmail matches the email without regard to case.
                users.ClearCache();
                var ann = users.GetFromEmail("ANN@lab.example");
                Assert.Equal(("Ann B", "D3", true), (ann.Name, ann.DepartmentID, ann.IsAdmin));
                // The user's project access comes through department D9: a read row for the user
                // on D9 and a read row for D9 on project P9.
                Assert.Equal("P9", ann.ProjectAccessMatrix.Single().ProjectID);
                Assert.True(users.Find("cc").IsActive);
                // The three users are the bootstrapped admin and the two created above.
                Assert.Equal(3, users.GetAll().Count);

                // Reads the current Version so the save passes the version check.
                var version = db.Count("SELECT Version FROM MD_User WHERE ID = 'U1'");
                // The manager is passed to Save, and the test expects Get to return the new phone
                // without a Refresh.
                db.Save($"{{ entities: [ {{ eClass: 'User', id: 'U1', version: {version}, phone: '+4511' }} ] }}", null, users);
                Assert.Equal("+4511", users.Get("U1").Phone);
            }
        }

        [Fact]
        public void ProjectAccessShowsInWhatTheUserReads()
        {
            using (var data = new LabData())
            {
                var users = Users(data.Db);
                users.BootstrapAdmin(null);
                users.Create(new User { ID = "U2", Email = "u2@lab.example", DepartmentID = "D1", IsActive = true });
                var projects = new ProjectManager(users, data.Db.Manager());
                var alpha = data.IDs["Alpha"];
                var u2 = new CurrentUser { ID = "U2", DepartmentID = "D1" };
                // Runs the Experiment query as U2 and counts the rows U2 may read.
                Func<int> experimentsOfU2 = () => data.Query(new QueryFromJSON(data.Db.Model, "Experiment", null, null), u2).Rows.Count;
                Assert.Equal(1, experimentsOfU2());

                // The access type is given in lower case. It comes back as "Write" in the list
                // below.
                projects.AddAccess(alpha, "write", "u2", null);
                Assert.Equal(2, experimentsOfU2());
                projects.AddAccess(alpha, "Read", null, "d5");
                // The list holds three entries once the department grant is added. The access
                // types are compared after sorting.
                Assert.Equal(new[] { "Read", "Read", "Write" }, projects.GetAccessControlList(alpha).Select(a => (string)JObject.FromObject(a)["accessType"]).OrderBy(a => a));

                // "Own" is not an accepted access type.
                Assert.Equal(ErrorCode.InvalidInputFormat, Assert.Throws<UserMessageException>(() => projects.AddAccess(alpha, "Own", "u2", null)).Code);
                // A grant with neither a user nor a department is refused.
                Assert.Equal(ErrorCode.MissingParameters, Assert.Throws<UserMessageException>(() => projects.AddAccess(alpha, "Read", null, null)).Code);
                // A project manager acting as U2 may not remove access.
                Assert.Equal(ErrorCode.InvalidPermission, Assert.Throws<UserMessageException>(() => new ProjectManager(users, data.Db.Manager(u2)).RemoveAccess("u2", alpha)).Code);

                projects.RemoveAccess("u2", alpha);
                Assert.Equal(1, experimentsOfU2());
                // Removing the same access a second time finds nothing to remove.
                Assert.Equal(ErrorCode.EntityNotFound, Assert.Throws<UserMessageException>(() => projects.RemoveAccess("u2", alpha)).Code);
                projects.Delete(alpha);
                Assert.Equal(0, data.Db.Count("SELECT COUNT(*) FROM MD_Project"));
            }
        }

        [Fact]
        public void RolesAreAssignedAndRevokedByAdminsAndDataManagers()
        {
            using (var db = TestDatabase.Create())
            {
                var users = Users(db);
                users.BootstrapAdmin(null);
                users.Create(new User { ID = "DM", Email = "dm@lab.example", DepartmentID = "D1", IsActive = true });
                users.Create(new User { ID = "U1", Email = "u1@lab.example", DepartmentID = "D1", IsActive = true });
                // Each role row carries either a project or a department. Joining both after "@"
                // gives labels such as "Analyst@P1", and sorting them makes the order stable.
                Func<IEnumerable<string>> rolesOfU1 = () => users.Get("U1").RoleAccessMatrix.Select(r => r.Role + "@" + r.ProjectID + r.DepartmentID).OrderBy(r => r);

                // The admin makes DM a data manager over project P1 and department D1. This scope
                // limits what DM may assign later.
                new UserRoleManager(users, db.Manager(), new UserAccessor(db.Admin)).Assign(UserRole.DATA_MANAGER, "dm", new List<string> { "P1" }, new List<string> { "D1" });
                // Acts as DM with the roles loaded from DM's stored record.
                var dm = new UserRoleManager(users, db.Manager(), new UserAccessor(AsCurrent(users.Get("DM"))));
                dm.Assign("Analyst", "u1", new List<string> { "P1" });
                dm.Assign("Reviewer", "u1", new List<string> { "P1" }, new List<string> { "D1" });
                Assert.Equal(new[] { "Analyst@P1", "Reviewer@D1", "Reviewer@P1" }, rolesOfU1());

                // P2 is outside DM's scope.
                Assert.Throws<UserMessageException>(() => dm.Assign("Analyst", "u1", new List<string> { "P2" }));
                // An assignment with neither projects nor departments is refused.
                Assert.Throws<UserMessageException>(() => dm.Assign("Analyst", "u1"));
                var u1 = new UserRoleManager(users, db.Manager(), new UserAccessor(AsCurrent(users.Get("U1"))));
                // A user with no manager role may not revoke, even their own role.
                Assert.Throws<UserMessageException>(() => u1.Revoke("Analyst", "u1", new List<string> { "P1" }));

                dm.Revoke("Reviewer", "u1", new List<string> { "P1" });
                Assert.Equal(new[] { "Analyst@P1", "Reviewer@D1" }, rolesOfU1());
                // The admin revokes with a lower-case role name and no scope, which removes the
                // remaining Reviewer@D1.
                new UserRoleManager(users, db.Manager(), new UserAccessor(db.Admin)).Revoke("reviewer", "u1");
                Assert.Equal(new[] { "Analyst@P1" }, rolesOfU1());
                dm.Assign("Analyst", "u1", null, new List<string> { "D1" });
                dm.Assign("Reviewer", "u1", null, new List<string> { "D1" });
                // Revoking by department leaves the project-scoped Analyst and the
                // department-scoped Analyst in place.
                dm.Revoke("Reviewer", "u1", null, new List<string> { "D1" });
                Assert.Equal(new[] { "Analyst@D1", "Analyst@P1" }, rolesOfU1());
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task EventsOnTheBusRecordLogonsAndTextRequestParties()
        {
            using (var db = TestDatabase.Create())
            {
                var outbox = Path.Combine(Path.GetTempPath(), "oblatec-sms-" + Guid.NewGuid().ToString("N"));
                var gateway = $"http://127.0.0.1:{FreePort()}/sms/";
                var settings = db.Settings();
                settings.SmsGatewayURL = gateway;
                var users = Users(db);
                users.BootstrapAdmin(null);
                users.Create(new User { ID = "R1", Email = "r1@lab.example", Phone = "+4512345678", DepartmentID = "D1", IsActive = true });
                users.Create(new User { ID = "S1", Email = "s1@lab.example", Phone = "+4587654321", DepartmentID = "D1", IsActive = true });
                var sender = new MessageSender(users, new SettingsRepository(settings));
                var cache = new MemoryCache(new MemoryCacheOptions());

                using (new SmsGatewayStandIn(gateway, outbox))
                using (var activator = new BuiltinHandlerActivator())
                {
                    // Handlers are registered as factories, so the activator builds a handler for
                    // each message.
                    activator.Register(() => new UserLoggedOnHandler(db.Manager(), cache));
                    activator.Register(() => new EntityUpdateEventHandler(sender, sender));
                    // Each test gets a new InMemNetwork, so the "events" queue is not shared, and
                    // SendLocal delivers to that same queue.
                    var bus = Configure.With(activator).Transport(t => t.UseInMemoryTransport(new InMemNetwork(), "events"))
                        .Serialization(s => s.Register(c => new NewtonsoftJsonSerializer())).Start();

                    await bus.SendLocal(new UserLoggedOnEvent { ID = "R1" });
                    var request = new Request { ID = "R0001", EClass = "Request", SentByID = "S1", RecipientID = "R1", Type = "Assay", Description = "pH" };
                    await bus.SendLocal(new EntityUpdateEvent { Entity = request, StatusBefore = "Initial", StatusAfter = "Sent" });
                    await bus.SendLocal(new EntityUpdateEvent { Entity = request, StatusBefore = "Sent", StatusAfter = "InProgress" });
                    // Three status changes are sent, but only two texts are expected, so one of
                    // them sends none.
                    await bus.SendLocal(new EntityUpdateEvent { Entity = request, StatusBefore = "Received", StatusAfter = "Completed" });

                    var texts = WaitForFiles(outbox, 2);
                    Assert.Equal(2, texts.Length);
                    Assert.Contains(texts, t => t.Contains("To: +4512345678") && t.Contains("Request sent from S1 [R0001]"));
                    Assert.Contains(texts, t => t.Contains("To: +4587654321") && t.Contains("was received by R1"));
                    await sender.SendSmsAsync("+4511112222", "direct");
                    Assert.Contains(WaitForFiles(outbox, 3), t => t.Contains("To: +4511112222") && t.Contains("direct"));

                    var first = db.Scalar("SELECT LastSessionStartedUtc FROM MD_UserLogon WHERE UserID = 'R1'");
                    await bus.SendLocal(new UserLoggedOnEvent { ID = "R1" });
                    await bus.SendLocal(new UserLoggedOnEvent { ID = "S1" });
                    // Handling runs off the test thread. This loop waits up to 5 seconds (50 × 100
                    // ms) for a second logon row to appear.
                    for (int i = 0; i < 50 && db.Count("SELECT COUNT(*) FROM MD_UserLogon") < 2; i++) Thread.Sleep(100);
                    // The repeated logon of R1 leaves its first LastSessionStartedUtc unchanged.
                    Assert.Equal(first, db.Scalar("SELECT LastSessionStartedUtc FROM MD_UserLogon WHERE UserID = 'R1'"));
                    Assert.Equal(1, db.Count("SELECT COUNT(*) FROM MD_UserLogon WHERE UserID = 'S1'"));
                }
                Directory.Delete(outbox, true);
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task MessageSenderMailsThroughTheServerAndTextsPhones()
        {
            using (var db = TestDatabase.Create())
            {
                var outbox = Path.Combine(Path.GetTempPath(), "oblatec-mail-" + Guid.NewGuid().ToString("N"));
                var settings = db.Settings();
                settings.Mail = new OblatecSettings.MailSettings { Server = "127.0.0.1", Port = FreePort(), Username = "oblatec@localhost", Password = "oblatec" };
                var users = Users(db);
                users.BootstrapAdmin(null);
                users.Create(new User { ID = "U1", Name = "Ann", Email = "ann@lab.example", Phone = "12345", IsActive = true });
                var sender = new MessageSender(users, new SettingsRepository(settings));

                using (new SmtpStandIn(settings.Mail.Port.Value, "oblatec@localhost", "oblatec", outbox))
                {
                    // Given a user ID, the sender looks up that user's address and greets the user
                    // by name.
                    await sender.SendEmailAsync("u1", "Results ready", "Your pH results are in.");
                    await sender.SendEmailAsync("bob@else.example", "Hello", "Plain address");
                    var mails = WaitForFiles(outbox, 2);
                    Assert.Contains("Subject: Results ready", mails[0]);
                    Assert.Contains("Dear Ann,", mails[0]);
                    Assert.Contains("Your pH results are in.", mails[0]);
                    Assert.Contains("<bob@else.example>", mails[1]);
                }
                await Assert.ThrowsAsync<UserMessageException>(() => sender.SendEmailAsync("nobody", "x", "y"));
                // The settings here set no SMS gateway URL, and texting U1 is refused.
                await Assert.ThrowsAsync<UserMessageException>(() => sender.SendSmsAsync("U1", "x"));
                await Assert.ThrowsAsync<UserMessageException>(() => sender.SendSmsAsync("nobody", "x"));
                // With settings that have no Mail section, the call ends without error. The next
                // line shows that no mail file was written.
                await new MessageSender(users, new SettingsRepository(db.Settings())).SendEmailAsync("u1", "Off", "mail is off");
                Assert.Equal(2, Directory.GetFiles(outbox).Length);
                Directory.Delete(outbox, true);
            }
        }
    }
}
