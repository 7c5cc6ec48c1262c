/*
 * Settings shared by the commands: the connection string, DBMS name, data model, output writer and
 * the flags that pick optional steps. Every value except the new-database flag is fixed at
 * construction.
 */
using System;

namespace Oblatec.DbUp
{
    public class Options
    {
        public string ConnectionString { get; private set; }
        public string DBMS { get; private set; }
        public string DBMSInitialPassword { get; private set; }
        public Oblatec.Core.DataAccess.Model.Datamodel Model { get; }
        public bool OblatecDatamodel { get; private set; }
        public bool UseMigrationsForNewDatabase { get; set; }
        public string URIBase { get; private set; }
        public Action<string> OutputWriter { get; private set; }

        public Options(string connectionString, string dbms, string dbmsPassword, Action<string> outputWriter,bool oblatecDatamodel, string uriBase, Oblatec.Core.DataAccess.Model.Datamodel model = null)
        {
            OblatecDatamodel = oblatecDatamodel;
            ConnectionString = connectionString;
            DBMS = dbms;
            DBMSInitialPassword = dbmsPassword;
            OutputWriter = outputWriter;
            URIBase = uriBase;
            // Without a given model, the embedded one is parsed here once; DbupModel parses anew
            // on every read, so keeping this instance gives every step of a command the same model
            // object.
            Model = model ?? DbupDatamodel.DbupModel;
        }
    }
}
