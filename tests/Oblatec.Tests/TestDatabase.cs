/*
 * Gives each test a throwaway SQLite file in the temp folder, named by a fresh GUID, and points
 * every helper at that one file. Create builds the schema with NewDbCommand. Manager and Settings
 * aim the data-access layer at the file, Save runs a JSON payload through ServiceSaveEntities, and
 * Scalar and Count read results with plain ADO.NET. UserAccessor hands a fixed CurrentUser to the
 * services. Dispose clears the connection pools before it deletes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess.Managers;
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.DataAccess.Queries;
using Oblatec.Core.Infrastructure;
using Oblatec.Core.Infrastructure.UserManagement;
using Oblatec.Core.Settings;
using Oblatec.Modules.DataUpload;
using Oblatec.DbUp;
using Oblatec.DbUp.Commands;

namespace Oblatec.Tests
{
    /// <summary>
    /// A SQLite file of its own, made by the migration tool's new-db command.
    /// </summary>
    public class UserAccessor : ICurrentUserAccessor
    {
        public UserAccessor(CurrentUser user)
        {
            CurrentUser = user;
        }

        public CurrentUser CurrentUser { get; set; }
    }

    public sealed class TestDatabase : IDisposable
    {
        /// <summary>
        /// Computed once per instance, so every connection, manager and settings object from this
        /// instance uses the same file.
        /// </summary>
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "oblatec-" + Guid.NewGuid().ToString("N") + ".db");

        public string ConnectionString => "Data Source=" + Path;

        /// <summary>
        /// Returns a database whose schema is already built. Tests that must change the model
        /// before building use the constructor instead.
        /// </summary>
        public static TestDatabase Create(Datamodel model = null)
        {
            var db = new TestDatabase();
            new NewDbCommand(db.Options(model)).Execute();
            return db;
        }

        public Options Options(Datamodel model = null)
        {
            // "SQLITE" selects the DBMS for the new-db command. When model is null, that null is
            // passed to Options.
            return new Options(ConnectionString, "SQLITE", null, null, false, null, model);
        }

        /// <summary>
        /// The default acting user for Manager and Save. IsAdmin is set so that admin-only saves,
        /// such as inserting a Project, are allowed.
        /// </summary>
        public CurrentUser Admin { get; } = new CurrentUser { ID = "ADMIN", DepartmentID = "D1", IsAdmin = true };

        public OblatecSettings Settings()
        {
            return new OblatecSettings { ConnectionString = ConnectionString, Database = new OblatecSettings.DatabaseSettings { DBMS = "SQLITE" } };
        }

        public Datamodel Model { get; } = DbupDatamodel.DbupModel;

        public SqliteDataAccessManager Manager(CurrentUser user = null)
        {
            // When no user is given, the manager acts as Admin.
            return new SqliteDataAccessManager(null, Model, Settings(), new UserAccessor(user ?? Admin));
        }

        /// <summary>
        /// Saves the entities of the JSON through ServiceSaveEntities, as the user (the admin by default).
        /// </summary>
        public List<DynamicEntity> Save(string json, CurrentUser user = null, IOblatecUserManager users = null)
        {
            // Builds a new service and manager for each call, so calls share only the database
            // rows. Passing a user manager lets the service work with that manager, whose cache
            // the caller may also read.
            return new ServiceSaveEntities(Manager(user), Model, new UserAccessor(user ?? Admin), new SettingsRepository(Settings()), users).Save(JObject.Parse(json));
        }

        /// <summary>
        /// Runs the SQL with the values as the parameters @p0, @p1, ...
        /// </summary>
        public object Scalar(string sql, params object[] values)
        {
            // Opens a new connection for each call and closes it again, so the test holds no
            // connection between checks.
            using (var connection = new SqliteConnection(ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    for (int i = 0; i < values.Length; i++)
                        command.Parameters.AddWithValue("@p" + i, values[i]);
                    return command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Also used to read a single numeric or boolean column, such as Version or Approved, not
        /// only COUNT(*).
        /// </summary>
        public long Count(string sql, params object[] values) => Convert.ToInt64(Scalar(sql, values));

        public void Dispose()
        {
            // Microsoft.Data.Sqlite pooling can keep the file open after connections are closed.
            // Clearing the pools first lets File.Delete remove it.
            SqliteConnection.ClearAllPools();
            File.Delete(Path);
        }
    }
}
