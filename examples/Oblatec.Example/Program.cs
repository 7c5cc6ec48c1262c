/*
 * Runs the libraries end to end on one SQLite file. It creates the database when the file is
 * missing, loads the database views into the model, and seeds an admin and the AssayDM demo data
 * when no user exists. It then saves one sample through the JSON save service and reads back
 * methods and that sample. The same UserAccessor goes to every manager and service, so all of this
 * runs as one fixed admin user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess.Managers;
using Oblatec.Core.DataAccess.OData;
using Oblatec.Core.DataAccess.Queries.Definitions;
using Oblatec.Core.Infrastructure;
using Oblatec.Core.Infrastructure.UserManagement;
using Oblatec.Core.Settings;
using Oblatec.DbUp;
using Oblatec.DbUp.Commands;
using Oblatec.Demo.AssayDM;
using Oblatec.Demo.DemoManager;
using Oblatec.Modules.DataUpload;

namespace Oblatec.Example
{
    /// <summary>
    /// Does the host's part for the libraries on a SQLite file: it creates their classes, hands
    /// them the current user, and prints what a query and the OData feed give back.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Holds one CurrentUser for the whole run, where a host would hold the user of each
        /// request.
        /// </summary>
        class UserAccessor : ICurrentUserAccessor
        {
            public CurrentUser CurrentUser { get; set; }
        }

        public static void Main(string[] args)
        {
            // The first argument names the SQLite file; without one, example.db in the working
            // directory is used.
            var path = args.Length > 0 ? args[0] : "example.db";
            // Only a missing file gets a new database; an existing file is reused as is, so a
            // rerun keeps earlier saves.
            if (!File.Exists(path))
                new NewDbCommand(new Options("Data Source=" + path, "SQLITE", null, null, false, null)).Execute();

            var settings = new OblatecSettings { ConnectionString = "Data Source=" + path, Database = new OblatecSettings.DatabaseSettings { DBMS = "SQLITE" } };
            var model = DbupDatamodel.DbupModel;
            // Every manager and service below reads this accessor, so all writes run as the
            // bootstrap user with IsAdmin set.
            var currentUser = new UserAccessor { CurrentUser = new CurrentUser { ID = Oblatec.Core.DataAccess.User.BOOTSTRAP_USER_ID, DepartmentID = "D123", IsAdmin = true } };
            var dam = new SqliteDataAccessManager(null, model, settings, currentUser);
            // Loads the database views' columns into the model once, before the services below use
            // the model.
            using (var adapter = dam.CreateAdapter())
                model.UpdateViewColumns(adapter.LoadDatabaseViews());

            var users = new OblatecUserManager(new MemoryCache(new MemoryCacheOptions()), dam, currentUser);
            // Seeding runs only on a database without users, so a second run skips the admin and
            // the demo data.
            if (!users.GetAll().Any())
            {
                users.BootstrapAdmin("admin@lab.example");
                IDemoSetup demo = new DemoSetupAssayDM();
                demo.InitializeDatabase(dam, model, null, currentUser, new SettingsRepository(settings));
            }

            // Save returns the saved entities, and [0] is the single sample in the JSON; its ID is
            // printed and then used as the feed filter.
            var saved = new ServiceSaveEntities(dam, model, currentUser, new SettingsRepository(settings))
                .Save(JObject.Parse("{ entities: [ { eClass: 'Sample', name: 'Example sample', format: 'Tube', description: 'Saved by the example' } ] }"))[0];
            Console.WriteLine("Saved sample " + saved.ID);

            Console.WriteLine("Methods:");
            // Url turns the name and value pairs into the query parameters that the OData query
            // would receive from a request URL.
            var methods = new QueryFromODataURL(model, "Method", Url("$select", "ID,Name,StepType", "$orderby", "Name"));
            using (var adapter = dam.CreateAdapter())
                foreach (var method in adapter.ExecuteQueryDefinition(methods).Rows)
                    Console.WriteLine("  " + string.Join(", ", method.Values));

            Console.WriteLine("OData v3 feed of the saved sample:");
            Console.WriteLine(new ODataV3Service(model, dam).GetEntitySetAtomFeed("http://localhost", "StorageItem", Url("$filter", "ID eq '" + saved.ID + "'")));
        }

        static List<KeyValuePair<string, StringValues>> Url(params string[] pairs)
        {
            // Pairs up the arguments: ("$select", "ID", "$orderby", "Name") gives two parameters;
            // an odd last argument is dropped, since pairs.Length / 2 rounds down.
            return Enumerable.Range(0, pairs.Length / 2).Select(i => new KeyValuePair<string, StringValues>(pairs[2 * i], pairs[2 * i + 1])).ToList();
        }
    }
}
