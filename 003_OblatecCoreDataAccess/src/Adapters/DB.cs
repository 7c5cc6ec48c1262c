/*
 * Groups string constants in nested static classes: access scopes, the Read, Write and None access
 * types, and database type names. Each value is a plain string, so callers compare it with
 * ordinary string equality. Two groups both define a None constant; they are separate fields that
 * hold equal text.
 */
namespace Oblatec.Core.DataAccess.Adapters
{
    /// <summary>
    /// Static class used to indicate the different kinds of databases supported by the framework.
    /// </summary>
    public static class DB
    {
        public static class AccessScope
        {
            public const string None = "None";
            public const string All = "All";
            public const string Admin = "Admin";
            public const string User = "User";
            public const string Department = "Department";
            public const string Project = "Project";
            public const string DataManager = "DataManager";
        }

        public static class AccessType
        {
            public const string Read = "Read";
            public const string Write = "Write";
            public const string None = "None";
        }

        /// <summary>
        /// These values are upper-case, so text that is compared against them must use the same
        /// case unless the comparison ignores case.
        /// </summary>
        public static class Type
        {
            public const string Oracle = "ORACLE";
            public const string Sqlserver = "SQLSERVER";
            public const string Mysql = "MYSQL";
            public const string Postgresql = "POSTGRESQL";
            public const string Sqlite = "SQLITE";
        }
    }
}
