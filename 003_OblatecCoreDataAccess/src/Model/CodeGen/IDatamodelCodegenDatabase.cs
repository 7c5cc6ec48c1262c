/*
 * Declares generators that each take parts of a Datamodel, such as tables, views, sequences or
 * model differences, and return their output as one string. A few members take no arguments at
 * all.
 */
using System.Collections.Generic;

namespace Oblatec.Core.DataAccess.Model.CodeGen
{
    public interface IDatamodelCodegenDatabase
    {
        string GenerateTables(IEnumerable<Datamodel.Table> tables);
        string GenerateAuditTables(IEnumerable<Datamodel.Table> tables);
        string GenerateAuditTriggers(IEnumerable<Datamodel.Table> tables);
        /// <summary>
        /// Each tuple pairs two Column objects; the interface itself sets no meaning for which
        /// element comes first.
        /// </summary>
        string GenerateAlterColumns(List<System.Tuple<Datamodel.Column, Datamodel.Column>> differentColumns);
        string UpsertSequences(IEnumerable<Datamodel.Table> tables);
        string UpsertSequence(Sequence sequence);
        string TruncateTables(IEnumerable<Datamodel.Table> tables);
        string GenerateMissingColumns(DatamodelDifferences differences);
        string InitializeDatabase(Datamodel model);
        string GenerateUserTables();
        string InsertSeedData();
        string GenerateIndices(IEnumerable<Datamodel.Table> tables);
        string GenerateViews(List<Datamodel.View> views);
    }
}
