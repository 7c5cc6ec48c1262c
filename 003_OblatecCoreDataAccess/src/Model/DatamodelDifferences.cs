/*
 * Compares an expected datamodel against the one read from a database and records what the
 * database lacks or holds differently. The constructor runs the whole comparison at once, so the
 * public lists are complete as soon as the object exists. Compare walks the expected tables, and
 * CompareColumns walks the columns of each table that was found. Between them they fill the lists
 * for missing tables, missing columns, sequence mismatches and changed columns, and the Errors
 * list for changes that cannot be applied to existing data. AreCompatible looks only at the four
 * difference lists, never at Errors.
 */
using System;
using System.Collections.Generic;
using Oblatec.Core.DataAccess.Adapters;
using Oblatec.Core.Infrastructure;

// ReSharper disable once CheckNamespace
// ReSharper disable ArrangeStaticMemberQualifier

namespace Oblatec.Core.DataAccess.Model
{
    /// <summary>
    ///     Represents the differences between two Datamodels
    /// </summary>
    public class DatamodelDifferences
    {
        private readonly string _databaseType;
        private readonly IDatabaseAdapter _adapter;
        readonly Datamodel _expected;
        readonly Datamodel _actual;

        /// <summary>
        ///     Represents the differences between two Datamodels
        /// </summary>
        /// <param name="expected">The datamodel as it should be</param>
        /// <param name="actual">The datamodel as it exists in the database</param>
        public DatamodelDifferences(Datamodel expected, Datamodel actual, string databaseType = "SQLSERVER", IDatabaseAdapter adapter = null)
        {
            _expected = expected;
            _actual = actual;
            _databaseType = databaseType;
            _adapter = adapter;

            // The list properties are initialized before the constructor body runs, so Compare can
            // already add to them here.
            Compare();
        }

        /// <summary>
        ///     Missing Tables
        /// </summary>
        public List<Datamodel.Table> MissingTables { get; set; } = new List<Datamodel.Table>();

        /// <summary>
        ///     Missing Columns
        /// </summary>
        public List<Datamodel.Column> MissingColumns { get; set; } = new List<Datamodel.Column>();

        /// <summary>
        ///     Missing Sequences
        /// </summary>
        public List<Datamodel.Table> MissingSequences { get; set; } = new List<Datamodel.Table>();

        /// <summary>
        ///     Possible issues with backward compatiability
        /// </summary>
        public List<string> Errors { get; } = new List<string>();

        /// <summary>
        ///     Columns where the types have changed
        /// </summary>
        public List<Tuple<Datamodel.Column, Datamodel.Column>> DifferentColumns { get; set; } = new List<Tuple<Datamodel.Column, Datamodel.Column>>();


        /// <summary>
        ///     True if the datamodels are compatible with eachother
        /// </summary>
        public bool AreCompatible => MissingColumns.Count == 0 && MissingTables.Count == 0 && MissingSequences.Count == 0 && DifferentColumns.Count == 0;

        void Compare()
        {
            foreach (var table in _expected.Tables)
            {
                Datamodel.Table actualTable;
                try
                {
                    // A null result and a UserMessageException from the lookup both count as a
                    // missing table, and that table's columns are then not compared.
                    actualTable = _actual.FindTable(table.Name);

                    if (actualTable == null)
                    {
                        MissingTables.Add(table);
                        continue;
                    }

                    // A sequence mismatch is recorded but does not stop the column comparison
                    // below.
                    if (table.IDIsGeneratedSequence != actualTable.IDIsGeneratedSequence)
                        MissingSequences.Add(table);
                }
                catch (UserMessageException)
                {
                    MissingTables.Add(table);
                    continue;
                }

                CompareColumns(table, actualTable);
            }
        }

        private void CompareColumns(Datamodel.Table expectedTable, Datamodel.Table actualTable)
        {
            foreach (var column in expectedTable.Columns)
            {
                try
                {
                    var actualColumn = actualTable.FindColumn(column.Name);
                    // For a database type other than the two handled below, both types stay null.
                    // The type checks then always match, and sizes are compared as raw strings.
                    string expectedColumnType = null;
                    string actualColumnType = null;
                    string expectedColumnSize = column.Size;
                    string actualColumnSize = actualColumn.Size;

                    switch (_databaseType)
                    {
                        case "SQLSERVER":
                            // Sizes other than empty and MAX must be integer text, since int.Parse
                            // throws FormatException otherwise, and only UserMessageException is
                            // caught below.
                            expectedColumnType = column.SqlServerType;
                            actualColumnType = actualColumn.SqlServerType;
                            // Nulling the expected size leaves DECIMAL columns out of both the
                            // shrink check and the size comparison further down.
                            if (expectedColumnType == "DECIMAL")
                                expectedColumnSize = null;
                            // An error is raised only when both sizes are set and the expected one
                            // is not MAX. For example, an actual size of 50 or MAX against an
                            // expected 30 is reported.
                            if (!string.IsNullOrEmpty(actualColumnSize) && !string.IsNullOrEmpty(expectedColumnSize) && expectedColumnSize != "MAX" && (actualColumnSize == "MAX" || int.Parse(actualColumnSize) > int.Parse(expectedColumnSize)))
                                Errors.Add("Cannot make size smaller of existing column: " + column.Name + " in table: " + column.Table.FullName);

                            break;
                        case "SQLITE":
                            expectedColumnType = column.SqliteType;
                            actualColumnType = actualColumn.SqliteType;
                            // SQLite sizes are ignored entirely because the expected size is
                            // nulled.
                            expectedColumnSize = null;
                            break;
                    }


                    // && binds tighter than ||, so a size difference counts only when the expected
                    // size is not null, while nullability, primary key or type differences always
                    // count. The tuple holds the actual column first and the expected one second.
                    // Under SQLSERVER, an actual size of 50 against an expected 30 lands here and
                    // also in Errors.
                    if (actualColumnSize != expectedColumnSize && expectedColumnSize != null || actualColumn.AllowNull != column.AllowNull || actualColumn.IsPrimaryKey != column.IsPrimaryKey || actualColumnType != expectedColumnType)
                        DifferentColumns.Add(new Tuple<Datamodel.Column, Datamodel.Column>(actualColumn, column));
                    // Only a change from nullable to NOT NULL is checked, because the existing
                    // rows then need one of the two defaults.
                    if (!column.AllowNull && actualColumn.AllowNull && string.IsNullOrEmpty(column.UpgradeDefaultValue) && string.IsNullOrEmpty(column.DefaultValue))
                        Errors.Add("Columns changed to NOT NULL must set a Default or UpgradeDefault value in the datamodel for column: " + column.Name + " in table: " + column.Table.FullName);

                    if (actualColumnType != expectedColumnType)
                        Errors.Add("Cannot change type of existing column: " + column.Name + " in table: " + column.Table.FullName);
                }
                catch (UserMessageException)
                {
                    // Any UserMessageException raised in the try block, such as one from the
                    // column lookup, treats the column as missing.
                    if (!column.AllowNull && string.IsNullOrEmpty(column.UpgradeDefaultValue) && string.IsNullOrEmpty(column.DefaultValue))
                    {
                        // Without an adapter the error is always raised. With an adapter it is
                        // raised only when the table already has rows, and short-circuiting means
                        // no query runs when the adapter is null.
                        if (_adapter == null || 0 < Convert.ToInt32(_adapter.ExecuteScalar("SELECT COUNT(*) FROM " + column.Table.FullName)))
                            Errors.Add("New NOT NULL columns must set a Default or UpgradeDefault value in the datamodel for column: " + column.Name + " in table: " + column.Table.FullName);
                    }

                    // The column is listed as missing whether or not an error was added.
                    MissingColumns.Add(column);
                }
            }
        }
    }
}
