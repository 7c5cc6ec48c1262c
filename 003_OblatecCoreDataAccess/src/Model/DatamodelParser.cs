/*
 * Turns a line-oriented datamodel text into a Datamodel of tables and views. The static Parse
 * builds a one-use parser, and the tokenizer splits the text into token lines. The instance Parse
 * then walks those lines as a small state machine: GROUP:, TABLE: and VIEW: lines switch the
 * context, and the lines after them are read as table options, columns or view SQL. ValidateModel
 * gathers every error and throws them together. Only after that does PostProcessModel fill in
 * defaults and add the generated project-association tables, so those tables are not validated.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Newtonsoft.Json.Linq;
using Oblatec.Core.Infrastructure;

// ReSharper disable once CheckNamespace
namespace Oblatec.Core.DataAccess.Model
{
    // ReSharper disable once InconsistentNaming
    /// <summary>
    /// Parses (extracts structural information from) a Datamodel expression
    /// </summary>
    public class DatamodelParser
    {
        readonly Datamodel _model;
        private readonly string _modelDescription;
        private readonly Datamodel _lookupModel;

        /// <summary>
        ///  Parses (extracts structural information from) a Datamodel expression
        /// </summary>
        /// <param name="modelDescription">Datamodel expression</param>
        /// <returns>Datamodel structure representationation</returns>
        public static Datamodel Parse(string modelDescription, Datamodel lookupModel = null)
        {
            // Each parser instance holds one model and is used for a single parse.
            var parser = new DatamodelParser(modelDescription, lookupModel);

            return parser.Parse();
        }

        readonly Regex _regexpSchemaAndTable = new Regex(@"^(\w+)\.(\w+)$");

        DatamodelParser(string modelDescription, Datamodel lookupModel = null)
        {
            _model = new Datamodel();
            _lookupModel = lookupModel;
            _modelDescription = modelDescription;
        }

        // ReSharper disable once CognitiveComplexity
        Datamodel Parse()
        {
            var tokenizer = new DatamodelTokenizer(_modelDescription);
            string currentGroup = null;
            Datamodel.Table currentTable = null;
            Datamodel.View currentView = null;

            var currentContext = CurrentContext.None;


            // Lines that are not headers and arrive in the None or Group context fall through the
            // switch below and are ignored.
            foreach (var line in tokenizer.TokenLines)
                if (line.Count >= 1)
                {
                    // Header keywords must be the first token and match case-sensitively. GROUP:
                    // also needs a second token holding the group name.
                    if (line[0].Text == "GROUP:")
                    {
                        currentContext = CurrentContext.Group;
                        // currentView keeps its value, but the Group context stops later
                        // non-header lines from reaching either the table or the view.
                        currentTable = null;

                        currentGroup = line[1].Text;
                        continue;
                    }

                    if (line[0].Text == "TABLE:")
                    {
                        currentContext = CurrentContext.Table;
                        // InitializeTable reads currentGroup.Length, so a GROUP: line must come
                        // before the first TABLE: or VIEW: line.
                        currentTable = InitializeTable(line, currentGroup);
                        _model.Tables.Add(currentTable);

                        continue;
                    }

                    if (line[0].Text == "VIEW:")
                    {
                        currentContext = CurrentContext.View;
                        currentView = InitializeView(line, currentGroup);
                        _model.Views.Add(currentView);

                        continue;
                    }

                    switch (currentContext)
                    {
                        case CurrentContext.Table:
                            // Inside a table, a first token ending in ":" is an option such as
                            // Read: or ID:. Any other first token declares or updates a column.
                            if (line[0].Text.EndsWith(":"))
                                AddTableOptions(currentTable, line);
                            else AddColumn(currentTable, line);
                            break;
                        case CurrentContext.View:
                            if (line[0].Text.EndsWith(":"))
                                AddViewOptions(currentView, line);
                            else currentView.SqlView += string.Join(" ", line.Select(l => l.Text)) + Environment.NewLine;
                            break;
                    }
                }

            ValidateModel();

            PostProcessModel();

            return _model;
        }

        private void PostProcessModel()
        {
            // Generated tables are collected here and added after the loop, because adding to
            // _model.Tables while enumerating it would throw InvalidOperationException.
            List<Datamodel.Table> extraTables = new List<Datamodel.Table>();

            foreach (var table in _model.Tables)
            {
                // Columns that a given FormOrder omits are appended in column order. For example,
                // FormOrder [Name] with columns ID, Name, Code becomes Name, ID, Code.
                if (table.FormOrder.Any())
                {
                    // any missing?
                    foreach (var missing in table.Columns.Where(c => !table.FormOrder.Contains(c.Name)))
                        table.FormOrder.Add(missing.Name);
                }

                if (string.IsNullOrWhiteSpace(table.Label))
                    table.Label = table.Name;

                // Tables in these categories lose any Read: or Write: scope set in the text.
                switch (table.TableCategory)
                {
                    case "ResultEntity":
                    case "Associated":
                    case "Raw":
                        table.ReadAccessScope = string.Empty;
                        table.WriteAccessScope = string.Empty;
                        break;
                }

                // auto create the project associated entities
                switch (table.ProjectAssocation.ToLowerInvariant())
                {
                    case "multi":
                    {
                        // For a table named Order this creates Order_Project, an Associated table.
                        // It holds a non-nullable ProjectID foreign key to Project and a
                        // non-nullable EntityID foreign key to Order, which is marked as MasterID.
                        var associationEntity = new Datamodel.Table(table.Name + "_Project")
                        {
                            Group = table.Group, 
                            TableCategory = "Associated",
                            ReadAccessScope = "None",
                            WriteAccessScope = "None",
                            IsUpdateable = true,
                            DoAudit = true,
                            ClassInheritsFrom = "AssociatedRecord",
                            IsRaw = false
                        };
                        associationEntity.CreateSharedColumns();
                        associationEntity.Columns.Add(new Datamodel.Column(associationEntity, "ProjectID", "VARCHAR(30)", false, false, false, "Project", false));
                        var entityID = new Datamodel.Column(associationEntity, "EntityID", "VARCHAR(30)", false, false, false, table.Name, false);
                        entityID.IsMasterID = true;
                        associationEntity.Columns.Add(entityID);
                        extraTables.Add(associationEntity);
                        break; 
                    }
                    case "single":
                        // Single adds a nullable ProjectID foreign key to Project directly on the
                        // table.
                        table.Columns.Add(new Datamodel.Column(table, "ProjectID", "VARCHAR(30)", true, false, false, "Project", false));
                        break;
                }
            }
            _model.Tables.AddRange(extraTables);
        }

        // ReSharper disable once CognitiveComplexity
        void AddTableOptions(Datamodel.Table table, List<DatamodelTokenizer.Token> line)
        {
            switch (line[0].Text)
            {
                case "Read:":
                    // The remaining tokens are concatenated with no separator, so "Read: A, B"
                    // gives "A,B".
                    table.ReadAccessScope = string.Join("", line.Skip(1).Select(l => l.Text));
                    return;
                case "Write:":
                    table.WriteAccessScope = string.Join("", line.Skip(1).Select(l => l.Text));
                    return;
                case "Description:":
                    // Only the second token is taken, so a value with spaces must be written in
                    // brackets, which the tokenizer keeps as one token.
                    table.Description = line[1].Text;
                    return;
                case "Label:":
                    table.Label = line[1].Text;
                    return;
                case "FormOrder:":
                    // Commas are stripped from each token, so "FormOrder: Name, Code" gives Name
                    // and Code.
                    table.FormOrder = line.Skip(1).Select(l => l.Text.Replace(",", "")).ToList();
                    return;
                case "ID:":
                    var id = line[1].Text;
                    if (id[0] == 'T' || id[0] == 'V')
                        throw new Exception("Illegal ID prefix " + id + "; cannot start with a T or a V");
                    table.IDPrefix = id;

                    // An optional numeric third token sets the minimum digit count, so "ID: PR 5"
                    // gives prefix PR and 5 digits. A third token that is not a number is ignored.
                    if (line.Count > 2 && int.TryParse(line[2].Text, out var number))
                        table.IDMinDigits = number;
                    return;
                default:
                    throw new Exception("Unrecognized in datamodel: " + line[0].Text);
            }
        }

        Datamodel.Table InitializeTable(List<DatamodelTokenizer.Token> line, string currentGroup)
        {
            var table = new Datamodel.Table(line[1].Text)
            {
                Group = currentGroup
            };

            // The group name, one separator character and the table name must fit in 64 characters
            // together, so the group Sales (5 characters) allows table names of up to 58.
            if (currentGroup.Length + 1 + table.Name.Length > 64)
                throw new Exception("Table name too long: " + table.Name);

            // Flags are matched case-insensitively anywhere on the line, and NoAudit also turns
            // off updates.
            table.IsUpdateable = !line.Has("NoUpdates") && !line.Has("NoAudit");
            // Because Has also checks the category token, the category Raw sets IsRaw as well.
            table.IsRaw = line.Has("Raw");
            // The category must be the third token, before any flags.
            table.TableCategory = line[2].Text;
            table.DoAudit = !line.Has("NoAudit");
            table.IsInEntityIndex = line.Has("EntityIndex");
            table.AllowDuplicateNames = line.Has("AllowDuplicateNames");

            var assoc = line.Value("Project");
            if (assoc != null)
                table.ProjectAssocation = assoc;

            switch (table.TableCategory)
            {
                case "PrimaryEntity":
                case "BasicEntity":
                case "ResultEntity":
                    table.ClassInheritsFrom = table.TableCategory;
                    break;
                case "Associated":
                    table.ClassInheritsFrom = "AssociatedRecord";
                    break;
                case "Raw":
                    table.ClassInheritsFrom = "IDataRow";
                    break;
                default:
                    throw new Exception("Invalid table category: " + table.TableCategory);
            }

            table.CreateSharedColumns();

            return table;
        }

        Datamodel.View InitializeView(List<DatamodelTokenizer.Token> line, string currentGroup)
        {
            var view = new Datamodel.View
            {
                Name = line[1].Text,
                Group = currentGroup
            };

            if (currentGroup.Length + 1 + view.Name.Length > 64)
                throw new Exception("View name too long: " + view.Name);

            return view;
        }

        void AddViewOptions(Datamodel.View view, List<DatamodelTokenizer.Token> line)
        {
            switch (line[0].Text)
            {
                case "Read:":
                    // Views accept only the Read: option; any other option throws.
                    view.ReadAccessScope = string.Join("", line.Skip(1).Select(l => l.Text));
                    return;
                default:
                    throw new Exception("Unrecognized in datamodel: " + line[0].Text);
            }
        }

        void AddColumn(Datamodel.Table currentTable, List<DatamodelTokenizer.Token> line)
        {
            // This matches a standalone NOT token, because the tokenizer splits "NOT NULL" into
            // two tokens.
            if (line.Any(t => t.Text == "NOT"))
                throw new Exception("NOT NULL must be replaced by NOTNULL");

            var columnName = line[0].Text;
            // Names are matched case-insensitively. A line naming a column that already exists in
            // the table updates its attributes instead of adding a new column, and its type,
            // nullability, key and foreign key stay as first set.
            var existing = currentTable.Columns.SingleOrDefault(x => x.NameLC == columnName.ToLowerInvariant());
            
            if (existing == null)
            {
                string columnType;
                // Names longer than two characters that end in uppercase ID become VARCHAR(30),
                // and their second token is not read as a type, as in "CustomerID FK:Customer". A
                // column named just ID still needs a type.
                if (columnName.Length > 2 && columnName.EndsWith("ID"))
                    columnType = "VARCHAR(30)";
                else
                {
                    if (line.Count < 2)
                        throw new Exception("");
                    columnType = line[1].Text;
                }
                // A second token of NOTNULL means the type was left out.
                switch (columnType)
                {
                    case "NOTNULL":
                        throw new Exception("Invalid line");
                }

                existing = new Datamodel.Column(
                    currentTable,
                    columnName,
                    columnType,
                    !line.Any(t => t.Text == "NOTNULL"),
                    false,
                    line.Has("PK"),
                    line.Value("FK"),
                    false
                );
                currentTable.Columns.Add(existing);
            }

            // These attributes are reassigned on every line for the column, and Value returns null
            // when a tag is absent. Repeating a column therefore clears any attributes the
            // repeated line leaves out.
            existing.AdditionalOwner = line.Has("Owner");
            existing.Form.Label = line.Value("Label");
            existing.Description = line.Value("Description");
            existing.Form.Options = line.Value("Form");
            existing.Form.DocLink = line.Value("DocLink");
            // Unlike Has, this match is case-sensitive.
            existing.IsMasterID = line.Any(t => t.Text == "MasterID");
            existing.IsAlwaysVisible = line.Has("AlwVis");
            existing.DefaultValue = line.Value("Default");
            existing.RequireAuditEvent = line.Has("RequireAuditEvent");
            existing.UpgradeDefaultValue = line.Value("UpgradeDefault");
        }

        void ValidateModel()
        {
            // Errors from all tables are collected so that one exception reports every problem.
            var errors = new List<string>();

            foreach (var table in _model.Tables)
                ValidateTable(table, errors);

            if (errors.Any())
                throw new Exception(string.Join(Environment.NewLine, errors));
        }

        // ReSharper disable once CognitiveComplexity
        void ValidateTable(Datamodel.Table table, List<string> errors)
        {
            // Tables in the lookup model also count as foreign key targets, matched by name
            // case-insensitively.
            var allTables = new List<Datamodel.Table>(_model.Tables);
            if (_lookupModel != null)
                allTables.AddRange(_lookupModel.Tables);

            foreach (var column in table.Columns.Where(x => !string.IsNullOrWhiteSpace(x.ForeignKeyTo)))
                if (!allTables.Any(x => x.Name.Equals(column.ForeignKeyTo, StringComparison.InvariantCultureIgnoreCase)))
                    errors.Add("Column " + column.Name + " in table " + table.Name + " is foreign key to non-existing table " + column.ForeignKeyTo);

            foreach (var owner in table.Columns.Where(x => x.AdditionalOwner))
                if (!string.Equals(owner.ForeignKeyTo, "User", StringComparison.InvariantCultureIgnoreCase))
                    errors.Add("FK must be User when Owner is set on column " + owner.Name + " in table " + table.Name);

            if (!string.IsNullOrEmpty(table.ProjectAssocation) && 
                !table.ProjectAssocation.Equals("Multi", StringComparison.InvariantCultureIgnoreCase) &&
                !table.ProjectAssocation.Equals("Single", StringComparison.InvariantCultureIgnoreCase))
                errors.Add("Invalid value for Project:" + table.ProjectAssocation + ". Must be Project:Multi or Project:Single.");

            var columnNames = new List<string>();
            foreach (var column in table.Columns)
            {
                // The duplicate check is case-sensitive and reports each repeat, so three copies
                // of a column give two errors.
                if (columnNames.Contains(column.Name))
                    errors.Add("Duplicate column " + column.Name + " in table " + table.Name);
                columnNames.Add(column.Name);
            }

            if (table.TableCategory == "PrimaryEntity")
            {
                if (string.IsNullOrWhiteSpace(table.IDPrefix))
                    errors.Add("Missing ID spec for table " + table.Name);

                if (string.IsNullOrWhiteSpace(table.Description))
                    errors.Add("Missing description for table " + table.Name);
            }

            if (table.TableCategory == "Associated")
            {
                // Associated tables need exactly one column marked MasterID.
                if (table.Columns.Count(c => c.IsMasterID) != 1)
                    errors.Add("Invalid MasterID tag(s) for table " + table.Name);
            }
        }

        /// <summary>
        /// Group means a group header was seen but no table or view is open, and non-header lines
        /// are ignored in that state.
        /// </summary>
        enum CurrentContext
        {
            None,
            Group,
            Table,
            View
        }
    }
}
