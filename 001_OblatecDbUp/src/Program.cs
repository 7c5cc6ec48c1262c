/*
 * Command-line entry point. It parses the DBMS, connection-string and URI-base options, then
 * dispatches the new-db or upgrade subcommand, which builds Options and runs the matching command.
 * With no subcommand it only shows a hint. Exceptions raised while parsing or running are caught
 * in Main, printed and turned into exit code -1. Success gives 0, and the console waits for a key
 * before exiting in every case.
 */
using System;
using Microsoft.Extensions.CommandLineUtils;
using Oblatec.DbUp.Commands;
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.DataAccess;
using static Oblatec.Core.DataAccess.Model.Datamodel;

namespace Oblatec.DbUp
{
  public class Program
  {
    /// <summary>
    /// Static so that GetOptions, called from the subcommand callbacks, can read the values parsed
    /// in Main.
    /// </summary>
    private static CommandOption OPTION_DBMS;
    private static CommandOption OPTION_CS;
    private static CommandOption OPTION_URI_BASE;

    public static int Main(string[] args)
        {
      try
      {
        // An unknown argument throws instead of being ignored, and the catches below report it.
        var app = new CommandLineApplication(throwOnUnexpectedArg: true);
        app.Name = "Ixvino Database Migration Tool";
        app.HelpOption("-?|-h|--help");

        OPTION_DBMS = app.Option("--dbms <optionvalue>", "The database type: sqlserver | sqlite", CommandOptionType.SingleValue);
        OPTION_CS = app.Option("-cs | --connectionString <optionvalue>", "The connection string", CommandOptionType.SingleValue);
        OPTION_URI_BASE = app.Option("-ub | --uriBase <optionvalue>", "The base for URI's", CommandOptionType.SingleValue);

        app.OnExecute(() =>
        {
          app.ShowHint();
          Console.Read();
          return 0;
        });

        app.Command("new-db", command =>
        {
          command.Description = "Create a new database from scratch. Database must exist (if not Sqlite).";
          command.HelpOption("-?|-h|--help");
          var useMigrations = command.Option("--use-migrations", "Create database from migrations.", CommandOptionType.NoValue);

          command.OnExecute(() =>
          {
            Console.WriteLine("Creating new database...");
            var options = GetOptions();
            // This flag is the only option set after construction, through its public setter; only
            // new-db defines it.
            options.UseMigrationsForNewDatabase = useMigrations.HasValue();
            var success = new NewDbCommand(options).Execute();
            Console.WriteLine("-------------------------------------------");
            Console.WriteLine("Finished creating database.");
            return success ? 0 : -1;
          });

        });

        app.Command("upgrade", command =>
        {
          command.Description = "Upgrade database to latest version using migrations. Database must exist (if not Sqlite).";
          command.HelpOption("-?|-h|--help");
          command.OnExecute(() =>
          {
            Console.WriteLine("Upgrading database...");
            var success = new UpgradeCommand(GetOptions()).Execute();
            Console.WriteLine("-------------------------------------------");
            Console.WriteLine("Finished upgrading database.");
            return success ? 0 : -1;
          });
        });

        return app.Execute(args);
      }
      catch (ArgumentNullException e)
      {
        Console.ForegroundColor = ConsoleColor.Yellow;
        Console.WriteLine("The following required option is missing: --" + e.ParamName);
        Console.ResetColor();
        return -1;

      }
      catch (ArgumentException e)
      {
        Console.ForegroundColor = ConsoleColor.Yellow;
        Console.WriteLine(e.Message);
        Console.ResetColor();
        return -1;
      }
      catch (Exception e)
      {
        Console.BackgroundColor = ConsoleColor.Red;
        Console.WriteLine("An error occurred: ");
        Console.WriteLine(e);
        Console.ResetColor();
        return -1;
      }
      finally
      {
        // Runs after every outcome, including the returns above, and holds the console open until
        // a key is read.
        Console.Read();
      }
    }

    private static Options GetOptions()
    {
      // Upper-casing lets "--dbms sqlite" or "SqlServer" match the SQLITE and SQLSERVER cases. A
      // missing option gives null, which the commands reject as an unknown adapter.
      var dbms = OPTION_DBMS.Value()?.ToUpperInvariant();
      var connectionString = OPTION_CS.Value();
      var uriBase = OPTION_URI_BASE.Value();

      // The command line works on the Oblatec data model, so the upgrade command runs the embedded
      // scripts and the seed data.
      var options = new Options(connectionString, dbms, null, null, true, uriBase);
      // The output writer passed above is null, so the commands' Write messages print nothing;
      // these lines and DbUp's console log are the visible progress.
      Console.WriteLine("-------------------------------------------");
      Console.WriteLine("Using options: ");
      Console.WriteLine("  DBMS: " + options.DBMS);
      Console.WriteLine("  Connection: " + options.ConnectionString);
      Console.WriteLine("  URIBase: " + options.URIBase);
      Console.WriteLine("-------------------------------------------");
      return options;
    }
  }
}
