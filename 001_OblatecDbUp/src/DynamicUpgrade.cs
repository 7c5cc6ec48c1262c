/*
 * Brings a live database in line with a datamodel difference set, using a code generator to
 * produce SQL scripts and a database adapter to run each one. Execute runs a fixed sequence:
 * create missing tables with their audit tables, triggers and sequences; upsert remaining missing
 * sequences; add missing columns; rebuild audit triggers for tables that gained columns; alter
 * changed columns; then generate audit tables for every table in the model.
 */
using Oblatec.Core.DataAccess.Adapters;
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.DataAccess.Model.CodeGen;
using System.Linq;

namespace Oblatec.DbUp
{
	public class DynamicUpgrade
	{
		private readonly IDatabaseAdapter _adapter;
		private readonly DatamodelDifferences _differences;
		private readonly Datamodel _model;
		private readonly IDatamodelCodegenDatabase _codegen;

		public DynamicUpgrade(IDatabaseAdapter adapter, IDatamodelCodegenDatabase codegen, DatamodelDifferences differences, Datamodel model)
		{
			_adapter = adapter;
			_differences = differences;
			_model = model;
			_codegen = codegen;
		}

		public void Execute()
		{
			var missingTables = _differences.MissingTables.ToList();
			string newTablesScript = _codegen.GenerateTables(missingTables) + _codegen.GenerateAuditTables(missingTables) + _codegen.GenerateAuditTriggers(missingTables) + _codegen.UpsertSequences(missingTables);
			_adapter.ExecuteMultiStatementSql(newTablesScript);

			// We need to update sequences that are not in the modified tables
			var missingSequences = _differences.MissingSequences.ToList();
			_adapter.ExecuteMultiStatementSql(_codegen.UpsertSequences(missingSequences));

			string missingColumnsScript = _codegen.GenerateMissingColumns(_differences);
			_adapter.ExecuteMultiStatementSql(missingColumnsScript);

			// Distinct keeps a table that gained several columns from being listed more than once.
			var tablesModifiedWithMissingColumns = _differences.MissingColumns.Select(c => c.Table).Distinct().ToList();

			// This runs after the columns are added, so the rebuilt triggers can cover the new
			// columns.
			string triggersScript = _codegen.GenerateAuditTriggers(tablesModifiedWithMissingColumns);
			_adapter.ExecuteMultiStatementSql(triggersScript);

			// Column pairs whose primary-key flag differs are left out, so they are never altered
			// here.
			var goodDifferences = _differences.DifferentColumns.Where(x => x.Item1.IsPrimaryKey == x.Item2.IsPrimaryKey);
			string alterColumnsScript = _codegen.GenerateAlterColumns(goodDifferences.ToList());
			_adapter.ExecuteMultiStatementSql(alterColumnsScript);

			// Create the audit tables
			_adapter.ExecuteMultiStatementSql(_codegen.GenerateAuditTables(_model.Tables));
			
		}
	}
}
