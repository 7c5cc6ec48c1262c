/*
 * Returns a fixed AppFACS view that pairs each approval's department, ID and experiment with one
 * attached file per row.
 */
using Oblatec.Core.Infrastructure;

namespace Oblatec.Core.DataAccess.Queries
{
    public class DBViewsClientBavarian
    {
        public static string DDL(OblatecSettings settings)
        {
            return @"
GROUP: AppFACS
    VIEW: ApprovalDocs
    Read: Department,Project
SELECT app.DepartmentID, app.ID AS ApprovalID, app.ExperimentID, doc.FileID
FROM WFM_Approval AS app
JOIN WFM_ApprovalDoc AS doc ON doc.ApprovalID = app.ID
";
        }
    }
}
