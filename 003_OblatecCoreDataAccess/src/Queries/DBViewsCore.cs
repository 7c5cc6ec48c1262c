/*
 * Holds SQL view definitions for the Core group as strings. Two constants are DROP/CREATE scripts
 * with SQL_STATEMENT_SEPARATOR markers between statements; the rest use a text format of a
 * GROUP/VIEW/Read header followed by a SELECT body. EntityIndex builds one SELECT per data-model
 * table flagged for the entity index and joins them with UNION, using AddColumn to put NULL in
 * place of any optional column a table lacks so every branch has the same columns. EntityIndex and
 * EntityAttribute splice settings.Instance.URIBase into a literal that prefixes each ID to form a
 * URI. The code only builds strings and runs no SQL itself.
 */
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Oblatec.Core.Infrastructure;
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.DataAccess.Queries
{
    public class DBViewsCore
    {
        /// <summary>
        /// Recreates a view over PnS_Sample that exposes the owner columns UserID and DepartmentID
        /// next to Name and Description; the separator tokens mark where the script is split into
        /// separate statements.
        /// </summary>
        public const string TestRlsDepartment = @"
DROP VIEW IF EXISTS Test_D_TestRlsSamples
SQL_STATEMENT_SEPARATOR

CREATE VIEW Test_D_TestRlsSamples AS
SELECT ID, UserID, DepartmentID, Name, Description
FROM PnS_Sample

SQL_STATEMENT_SEPARATOR
";

        /// <summary>
        /// Each row is one collection member with its SortIndex. The join matches on both EClass
        /// and ID, so an ID is only looked up within its own entity class, and the inner join drops
        /// items that have no matching entity.
        /// </summary>
        public const string CollectionContent = @"
DROP VIEW IF EXISTS Core_D_CollectionContent
SQL_STATEMENT_SEPARATOR

CREATE VIEW Core_D_CollectionContent AS
SELECT i.CollectionID, i.SortIndex, e.ID, e.Name, e.EClass, e.Type, e.Status, e.UserID, e.DepartmentID
FROM Core_CollItem AS i
JOIN Core_V_Entity AS e ON e.EClass = i.EntityClass AND e.ID = i.EntityID

SQL_STATEMENT_SEPARATOR
";


        /// <summary>
        /// Emits the Core/Entity header and then the UNION of all branches. For a table named
        /// Sample that has Name and Status but no ModifiedBy column, the branch reads "SELECT
        /// '&lt;base&gt;:' + ID AS URI, ID, 'Sample' AS EClass, CreatedDate, CreatedBy, CreatedDate
        /// AS ModifiedDate, CreatedBy AS ModifiedBy, Name, NULL AS ExternalURI, ... UserID FROM
        /// &lt;FullName&gt;". ID, CreatedDate, CreatedBy and UserID are written unconditionally, so
        /// each flagged table must have them.
        /// </summary>
        public static string EntityIndex(Datamodel model, OblatecSettings settings)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(@"
GROUP: Core
    VIEW: Entity
    Read: All
");
            var parts = new List<string>();
            // If no table is flagged, parts stays empty, string.Join returns an empty string, and
            // the output is the header with no SELECT body.
            foreach (var table in model.Tables.Where(x => x.IsInEntityIndex))
            {
                StringBuilder part = new StringBuilder("SELECT '" + settings.Instance.URIBase + ":' + ID AS URI, ID, '" + table.Name + "' AS EClass, CreatedDate, CreatedBy, ");
                // This check compares lower-cased names, so ModifiedBy is found in any casing,
                // while AddColumn compares Name exactly.
                if (table.Columns.Any(x => x.NameLC == "modifiedby"))
                {
                    part.Append("ModifiedDate, ModifiedBy, ");
                }
                else
                {
                    // Aliasing the created values keeps the column count and names the same as in
                    // branches that do have modification columns, which UNION requires.
                    part.Append("CreatedDate AS ModifiedDate, CreatedBy AS ModifiedBy, ");
                }
                // UNION lines up columns by position, so this order has to stay the same for every
                // table.
                part.Append(AddColumn(table, "Name"));
                part.Append(AddColumn(table, "ExternalURI"));
                part.Append(AddColumn(table, "ExternalID"));
                // nameof only supplies the literal column name, such as "Type". PrimaryEntity is not
                // queried here.
                part.Append(AddColumn(table, nameof(PrimaryEntity.Type)));
                part.Append(AddColumn(table, "Status"));
                part.Append(AddColumn(table, "Description"));
                part.Append(AddColumn(table, nameof(PrimaryEntity.DepartmentID)));
                // UserID is added last, directly and with no trailing comma, because each
                // AddColumn result ends in ", " and needs another column after it.
                part.Append(nameof(PrimaryEntity.UserID) + " FROM " + table.FullName);
                parts.Add(part.ToString());
            }
            // Plain UNION, not UNION ALL, so identical rows from different branches collapse into
            // one.
            builder.AppendLine(string.Join(" UNION ", parts));
            return builder.ToString();
        }

        /// <summary>
        /// Returns "Status, " when the table has a column named exactly Status, and "NULL AS
        /// Status, " otherwise. The match is case-sensitive.
        /// </summary>
        static string AddColumn(Datamodel.Table table, string columnName)
        {
            if (table.Columns.Any(x => x.Name == columnName))
            {
                return columnName + ", ";
            }
            else
            {
                return "NULL AS " + columnName + ", ";
            }
        }

        /// <summary>
        /// Flattens barcodes, clone IDs, clone names and study numbers into
        /// URI/ID/EntityClass/Name/Value rows. One clone name is attached to the sample, to the
        /// experiment of its origin step, to the origin step itself and to every step that uses the
        /// sample as input. The inner joins drop samples that have no clone. The trailing lines are
        /// SQL comments and add no rows.
        /// </summary>
        public static string EntityAttribute(OblatecSettings settings)
        {
            return @"
GROUP: Core
    VIEW: EntityAttribute
    Read: All
-- Barcode to Sample
SELECT '" + settings.Instance.URIBase + @":' + smp.ID AS URI, smp.ID, 'Sample' AS EntityClass,
  'Barcode' AS Name, smp.Barcode AS Value
FROM PnS_Sample AS smp

-- Barcode to Plate
UNION 
SELECT '" + settings.Instance.URIBase + @":' + plate.ID AS URI, plate.ID, 'Plate' AS EntityClass,
  'Barcode' AS Name, plate.Barcode AS Value
FROM PnS_Plate AS plate

-- Barcode to Animal
UNION 
SELECT '" + settings.Instance.URIBase + @":' + e.ID AS URI, e.ID, 'Animal' AS EntityClass,
  'Barcode' AS Name, e.Barcode AS Value
FROM PnS_Animal AS e

-- Barcode to Instrument
UNION 
SELECT '" + settings.Instance.URIBase + @":' + e.ID AS URI, e.ID, 'Instrument' AS EntityClass,
  'Barcode' AS Name, e.Barcode AS Value
FROM PnS_Instrument AS e

-- Barcode to Instrument
UNION 
SELECT '" + settings.Instance.URIBase + @":' + e.ID AS URI, e.ID, 'StorageLocation' AS EntityClass,
  'Barcode' AS Name, e.Barcode AS Value
FROM PnS_Location AS e

-- CellCloneID to Sample
UNION 
SELECT '" + settings.Instance.URIBase + @":' + smp.ID AS URI, smp.ID, 'Sample' AS EntityClass,
  'CellCloneID' AS Name, smp.CellCloneID AS Value
FROM PnS_Sample AS smp

-- CellClone Name to Sample
UNION 
SELECT '" + settings.Instance.URIBase + @":' + smp.ID AS URI, smp.ID, 'Sample' AS EntityClass,
  'CellCloneName' AS Name, cc.Name AS Value
FROM PnS_Sample AS smp
JOIN Bio_CellClone AS cc ON cc.ID = smp.CellCloneID

-- CellClone Name to Sample Origin Experiment
UNION 
SELECT '" + settings.Instance.URIBase + @":' + step.ExperimentID AS URI, step.ExperimentID AS ID, 'Experiment' AS EntityClass,
  'CellCloneName' AS Name, cc.Name AS Value
FROM PnS_Sample AS smp
JOIN Bio_CellClone AS cc ON cc.ID = smp.CellCloneID
JOIN WFM_Step AS step ON step.ID = smp.OriginID

-- CellClone Name to Sample Origin Step
UNION 
SELECT '" + settings.Instance.URIBase + @":' + smp.OriginID AS URI, smp.OriginID AS ID, 'Step' AS EntityClass,
  'CellCloneName' AS Name, cc.Name AS Value
FROM PnS_Sample AS smp
JOIN Bio_CellClone AS cc ON cc.ID = smp.CellCloneID

-- CellClone Name to Sample Use Step
UNION 
SELECT '" + settings.Instance.URIBase + @":' + si.StepID AS URI, si.StepID AS ID, 'Step' AS EntityClass,
  'CellCloneName' AS Name, cc.Name AS Value
FROM PnS_Sample AS smp
JOIN WFM_StepInput AS si ON si.EntityID = smp.ID AND si.EntityClass = 'Sample'
JOIN Bio_CellClone AS cc ON cc.ID = smp.CellCloneID

-- StudyNo to Experiment
UNION 
SELECT '" + settings.Instance.URIBase + @":' + e.ID AS URI, e.ID AS ID, 'Experiment' AS EntityClass,
  'StudyNo' AS Name, e.StudyNo AS Value
FROM WFM_Experiment AS e
-- CellClone =>
--    Experiment
--    Step
--    Plate
--    Plasmid
--    Compound
--    Sample
--    (XRef)
--    (Attribute Value)

-- Compound =>
--    Experiment
--    Step
--    Plate
--    Plasmid
--    Sample
--    Primer
--    (XRef)
--    (Attribute Value)
--    AbChains
";

        }

        /// <summary>
        /// All views here fall under one Audit group, and each can be read only by Admin and
        /// DataManager. They pair Audit-schema tables with dbo tables to attach an ExperimentID.
        /// AuditTrailFiles combines three routes to a file with UNION. AuditTrailEvents tags log
        /// events with the op 'I' and maps CreatedBy and CreatedUtc onto the Modified columns so
        /// they line up with the audit rows.
        /// </summary>
        public const string AuditTrailQuery = @"

GROUP: Audit
    VIEW: AuditTrailExperiments
    Read: Admin,DataManager
SELECT ID AS ExperimentID, * 
FROM Audit.WFM_Experiment

VIEW: AuditTrailFiles
    Read: Admin,DataManager
SELECT e.ID AS ExperimentID, f.* 
FROM dbo.WFM_Experiment e
JOIN Audit.Core_File f ON f.SubjectClass = 'Experiment' AND f.SubjectID = e.ID
UNION
SELECT s.ExperimentID, f.* 
FROM dbo.Assay_ResultSet rs
JOIN Audit.Core_File f ON f.SubjectClass = 'ResultSet' AND f.SubjectID = rs.ID
JOIN dbo.WFM_Step s ON s.ID = rs.OriginID
UNION
SELECT s.ExperimentID, f.* 
FROM dbo.Assay_ResultSet rs
JOIN Audit.Core_File f ON f.ResultSetID = rs.ID
JOIN dbo.WFM_Step s ON s.ID = rs.OriginID

VIEW: AuditTrailNotes
    Read: Admin,DataManager
SELECT e.ID AS ExperimentID, n.*
FROM dbo.WFM_Experiment e
JOIN Audit.Core_Note n ON n.SubjectClass = 'Experiment' AND n.SubjectID = e.ID
UNION
SELECT s.ExperimentID, n.*
FROM dbo.WFM_Step s
JOIN Audit.Core_Note n ON n.SubjectClass = 'Step' AND n.SubjectID = s.ID
UNION
SELECT s.ExperimentID, n.*
FROM dbo.Assay_ResultSet rs
JOIN Audit.Core_Note n ON n.SubjectClass = 'ResultSet' AND n.SubjectID = rs.ID
JOIN dbo.WFM_Step s ON s.ID = rs.OriginID

VIEW: AuditTrailSteps
    Read: Admin,DataManager
SELECT s.*
FROM Audit.WFM_Step s

VIEW: AuditTrailSamples
    Read: Admin,DataManager
SELECT s.ExperimentID, sa.*
FROM Audit.PnS_Sample sa
JOIN dbo.WFM_Step s ON s.ID = sa.OriginID

VIEW: AuditTrailPlates
    Read: Admin,DataManager
SELECT s.ExperimentID, p.*
FROM Audit.PnS_Plate p
JOIN dbo.WFM_Step s ON s.ID = p.OriginID

VIEW: AuditTrailApprovals
    Read: Admin,DataManager
SELECT ap.*
FROM Audit.WFM_Approval ap

VIEW: AuditTrailApprovalSignatures
    Read: Admin,DataManager
SELECT ap.ExperimentID, aps.*
FROM Audit.WFM_ApprovalSignature aps
JOIN dbo.WFM_Approval ap ON aps.ApprovalID = ap.ID

VIEW: AuditTrailResultSets
    Read: Admin,DataManager
SELECT s.ExperimentID, rs.*
FROM dbo.WFM_Step s
JOIN Audit.Assay_ResultSet rs ON rs.OriginID = s.ID

VIEW: AuditTrailResultValues
    Read: Admin,DataManager
SELECT s.ExperimentID, rv.*
FROM dbo.Assay_ResultSet rs
JOIN Audit.Assay_ResultValue rv ON rv.ResultSetID = rs.ID
JOIN dbo.WFM_Step s ON s.ID = rs.OriginID

VIEW: AuditTrailEvents
    Read: Admin,DataManager
SELECT 'I' AS AuditOp, 
       ae.*, 
       s.ExperimentID AS ExperimentID,
       ae.CreatedBy AS ModifiedBy, 
	   ae.CreatedUtc AS ModifiedUtc
FROM dbo.Assay_ResultSet rs
JOIN dbo.Log_AuditEvent ae ON ae.SubjectClass = 'ResultSet' AND ae.SubjectID = rs.ID
JOIN dbo.WFM_Step s ON s.ID = rs.OriginID
UNION
SELECT 'I' AS AuditOp, 
       ae.*, 
       e.ID AS ExperimentID,
       ae.CreatedBy AS ModifiedBy, 
	   ae.CreatedUtc AS ModifiedUtc
FROM dbo.WFM_Experiment e
JOIN dbo.Log_AuditEvent ae ON ae.SubjectClass = 'Experiment' AND ae.SubjectID = e.ID

";

    }
}
