/*
 * Holds the configuration tree bound at startup: instrumentation, database, instance, security,
 * mail and the SMS gateway address. Each section has defaults, so missing sections still give
 * usable objects. Connection strings resolve lazily. A value set at the top level wins; otherwise
 * the database section builds the string from its parts for the chosen DBMS and caches it. Schema
 * (DDL) work gets its own string, built the same way from separate credentials.
 */
using MailKit.Security;

namespace Oblatec.Core.Infrastructure
{
    public class OblatecSettings
    {
        public InstrumentationSettings Instrumentation { get; set; } = new InstrumentationSettings();

        /// <summary>
        /// SQL Server is the default engine; DBMS is normalized on set, so a configured value like
        /// " sqlite " still reaches the SQLITE branch.
        /// </summary>
        public DatabaseSettings Database { get; set; } = new DatabaseSettings { DBMS = "SQLSERVER" };

        public InstanceSettings Instance { get; set; } = new InstanceSettings();

        public SecuritySettings Security { get; set; } = new SecuritySettings();

        public MailSettings Mail { get; set; } = new MailSettings();

        /// <summary>
        /// Where MessageSender posts text messages.
        /// </summary>
        public string SmsGatewayURL { get; set; } = "https://api.twilio.com/2010-04-01/Accounts/TWILIO-ACCOUNT-SID/SMS/Messages.json";

        private string _connectionString;
        /// <summary>
        /// A value set here takes precedence; while it is null, every read defers to the database
        /// section.
        /// </summary>
        public string ConnectionString { get { return _connectionString ?? Database.ConnectionString; } set { _connectionString = value; } }

        private string _ddlConnectionString;
        public string DDLConnectionString { get { return _ddlConnectionString ?? Database.DDLConnectionString; } set { _ddlConnectionString = value; } }

        public class MailSettings {
            public string Server { get; set; }

            public int? Port { get; set; }

            /// <summary>
            /// Auto lets MailKit pick implicit TLS or STARTTLS from the port.
            /// </summary>
            public SecureSocketOptions SecureSocketOption { get; set; } = SecureSocketOptions.Auto;

            public string Username { get; set; }

            public string Password { get; set; }
        }

        public class SecuritySettings
        {
            public const string SIGN_2FA = "2FA";
            public const string SIGN_LDAP = "LDAP";

            public const string DATA_ACCESS_ALL_WRITE = "W";
            public const string DATA_ACCESS_ALL_READ = "R";
            public const string DATA_ACCESS_DEPT_PROJECT = "DP";

            public AuthenticationSettings Authentication { get; set; } = new AuthenticationSettings();
            public LdapSettings LDAP { get; set; } = new LdapSettings();
            public string Key { get; set; } = "CHANGE-THIS-IN-PRODUCTION-32BYTE";
            
            /// <summary>
            /// Sign selects the sign-in scheme from the SIGN_ constants and DataAccess the data
            /// scope from the DATA_ACCESS_ constants; the defaults are 2FA and department/project.
            /// </summary>
            public string Sign { get; set; } = SIGN_2FA;
            public string DataAccess { get; set; } = DATA_ACCESS_DEPT_PROJECT;
        }

        public class AuthenticationSettings
        {
            public bool Windows { get; set; }
            public bool AllowInsecureBasic { get; set; }
        }

        public class LdapSettings
        {
            public string Server { get; set; }
            /// <summary>
            /// 389 is the standard unencrypted LDAP port.
            /// </summary>
            public int Port { get; set; } = 389;
        }

        public class InstanceSettings
        {
            private string _uriBase;

            public bool Cloud { get; set; } = false;
            public string Name { get; set; }
            public string URIBase
            {
                // Unless set explicitly, this is built from Name and Env: Name "alpha" with the
                // default Env gives "alpha:dev", and a null Name gives ":dev".
                get { return _uriBase ?? Name + ":" + Env; }
                set { _uriBase = value; }
            }
            public bool Regulated { get; set; }
            public string ClusterID { get; set; } = "oblatec";
            public string Env { get; set; } = "dev";
            public string EnvSymbol { get; set; } = "D";            
            public bool AllowE2ETests { get; set; }
            public string E2EKey { get; set; }
            public string BackgroundColor { get; set; }
        }

        public class InstrumentationSettings
        {
            public bool Disable { get; set; } = false;

            public string Key { get; set; } = "00000000-0000-0000-0000-000000000000";
        }

        public class DatabaseSettings
        {

            private string _DBMS;

            public string DBMS
            {
                get { return _DBMS; }
                // Trimmed and upper-cased so the switch labels in GetConnectionString match any
                // spelling in config; null stays null and later yields an empty connection string.
                set { _DBMS = value?.Trim().ToUpperInvariant(); }
            }

            public string Server { get; set; }
            public int? Port { get; set; }
            public string Database { get; set; }

            public string User { get; set; }
            public string Password { get; set; }
            public string UserDDL { get; set; }
            public string PasswordDDL { get; set; }

            public int Timeout { get; set; } = 30;
            public string Parameters { get; set; }

            private string _connectionString;
            public string ConnectionString
            {
                get
                {
                    // Built on first read and then cached, so changes to Server, User and the
                    // other parts are ignored once a non-empty string exists; an unknown DBMS
                    // yields "", which is rebuilt on every read.
                    if (string.IsNullOrEmpty(_connectionString))
                    {
                        _connectionString = GetConnectionString(User, Password);
                    }
                    return _connectionString;
                }
            }

            private string _ddlConnectionString;
            public string DDLConnectionString
            {
                get
                {
                    if (string.IsNullOrEmpty(_ddlConnectionString))
                    {
                        _ddlConnectionString = GetConnectionString(UserDDL, PasswordDDL);
                    }
                    return _ddlConnectionString;
                }
            }

            /// <summary>
            /// For SQLSERVER with Server "db1", Port 1433, Database "App", the default timeout,
            /// user "u" and password "p", this gives "Server=db1,1433;Initial
            /// Catalog=App;Connection Timeout=30;User ID=u;Password=p;" with Parameters appended
            /// as-is. With no user name, no credentials are added.
            /// </summary>
            private string GetConnectionString(string username, string password)
            {
                string connStr;
                switch (DBMS)
                {
                    case "SQLSERVER":
                        connStr = Port == null ? "Server=" + Server + ";" : $"Server={Server},{Port.Value};";
                        connStr += $"Initial Catalog={Database};Connection Timeout={Timeout};";
                        if (!string.IsNullOrEmpty(username))
                        {
                            connStr += "User ID=" + username + ";Password=" + password + ";";
                        }
                        connStr += Parameters;                        
                        break;
                    case "SQLITE":
                        // SQLite uses Server only, as the data source path; port, timeout,
                        // credentials and Parameters are ignored.
                        connStr = $"Data Source={Server};";
                        break;
                    default:
                        connStr = "";
                        break;
                }
                return connStr;
            }

            public bool IsDevOrLocalE2ETest
            {
                get
                {
                    // Compares against two fixed database names, ignoring case; a null Database
                    // gives false.
                    return Database != null && (Database.Equals("Oblatec_E2E_Tests", System.StringComparison.InvariantCultureIgnoreCase) ||
                        Database.Equals("Oblatec_SQL_Internal_Dev_20171107", System.StringComparison.InvariantCultureIgnoreCase));
                }
            }
        }
    }
}
