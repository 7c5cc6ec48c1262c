/*
 * Returns the SciQu group of view definitions, which read validation entries and the parent-child
 * references between them from SciQu_ValEntry and SciQu_ValEntryRef. Every view in the group is
 * readable by All.
 */
using Newtonsoft.Json;
using Oblatec.Core.DataAccess.Model;

namespace Oblatec.Core.DataAccess.Queries
{
    public class DBViewsSciQu
    {
        /// <summary>
        /// ValTraceabilityMatrix puts each entry in the URS columns, then left joins FSClaim
        /// children linked by 'FS2URS' references and DSClaim children referenced from either that
        /// entry or its FS claim. The left joins keep entries that have no claims, with NULL in
        /// those columns. ValClaimsHierarchy uses a recursive CTE: the anchor gives every entry as
        /// its own RootID, and the recursion adds each child of a row already found while carrying
        /// RootID along. For references A→B→C it yields A, B and C under root A, B and C under root
        /// B, and C under root C. ValRootClaimsHierarchy keeps only parentless anchors, so the same
        /// data yields only root A. A reference cycle keeps the recursion going until the server's
        /// recursion limit.
        /// </summary>
        public static string DDL(Infrastructure.OblatecSettings settings)
        {
            return @"
GROUP: SciQu
    VIEW: ValTraceabilityMatrix
    Read: All
SELECT eURS.Name AS URSName, eURS.Status AS URSStatus,
  eFS.Name AS FSName, eFS.Status AS FSStatus,
  eDS.Name AS DSName, eDS.Status AS DSStatus
FROM SciQu_ValEntry AS eURS
LEFT JOIN SciQu_ValEntryRef AS refFS ON refFS.ParentID = eURS.ID AND refFS.Type = 'FS2URS'
LEFT JOIN SciQu_ValEntry AS eFS ON eFS.ID = refFS.ChildID AND eFS.Type = 'FSClaim'
LEFT JOIN (SciQu_ValEntryRef AS refDS
  JOIN SciQu_ValEntry AS eDS ON eDS.ID = refDS.ChildID AND eDS.Type = 'DSClaim')
  ON refDS.ParentID = eURS.ID OR refDS.ParentID = eFS.ID

    VIEW: ValParentClaims
    Read: All
SELECT entry.id AS EntryID, parent.*
FROM SciQu_ValEntry AS entry
JOIN SciQu_ValEntryRef AS refP ON refP.ChildID = entry.ID
JOIN SciQu_ValEntry AS parent ON parent.ID = refP.ParentID

    VIEW: ValChildClaims
    Read: All
SELECT entry.id AS EntryID, child.*
FROM SciQu_ValEntry AS entry
JOIN SciQu_ValEntryRef AS refP ON refP.ParentID = entry.ID
JOIN SciQu_ValEntry AS child ON child.ID = refP.ChildID

    VIEW: ValClaimsHierarchy
    Read: All
WITH Claims AS
(
-- Initialization
SELECT e1.ID AS RootID, r1.ParentID, e1.ID, e1.Name, e1.Status, e1.Type, e1.Description, e1.Content, e1.ProjectID
FROM SciQu_ValEntry AS e1
LEFT JOIN SciQu_ValEntryRef AS r1 ON r1.ChildID = e1.ID
UNION ALL
-- Recursion
SELECT c.RootID, r2.ParentID, e2.ID, e2.Name, e2.Status, e2.Type, e2.Description, e2.Content, e2.ProjectID
FROM SciQu_ValEntry AS e2
JOIN SciQu_ValEntryRef AS r2 ON r2.ChildID = e2.ID
JOIN Claims c ON c.ID = r2.ParentID
)
SELECT * FROM Claims

    VIEW: ValRootClaimsHierarchy
    Read: All
WITH Claims AS
(
-- Initialization
SELECT e1.ID AS RootID, r1.ParentID, e1.ID, e1.Name, e1.Status, e1.Type, e1.Description, e1.Content, e1.ProjectID
FROM SciQu_ValEntry AS e1
LEFT JOIN SciQu_ValEntryRef AS r1 ON r1.ChildID = e1.ID
WHERE r1.ParentID IS NULL

UNION ALL
-- Recursion
SELECT c.RootID, r2.ParentID, e2.ID, e2.Name, e2.Status, e2.Type, e2.Description, e2.Content, e2.ProjectID
FROM SciQu_ValEntry AS e2
JOIN SciQu_ValEntryRef AS r2 ON r2.ChildID = e2.ID
JOIN Claims c ON c.ID = r2.ParentID
)
SELECT * FROM Claims

    VIEW: ValEntryAudit
    Read: All
SELECT * FROM Audit.SciQu_ValEntry
";
        }

    }
}
