using System.Collections.Generic;
using System.Linq;
using Oblatec.Core.DataAccess.Adapters;
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.DataAccess.Queries;
using Oblatec.Core.Infrastructure;
using Oblatec.Core.Infrastructure.UserManagement;

namespace Oblatec.Modules.DataUpload.Save
{
    /// <summary>
    /// The steps of a save that fill server-generated fields and refresh what depends on the
    /// saved rows.
    /// </summary>
    public class PostProcessor
    {
        /// <summary>
        /// Rows and columns of the plate formats, by number of wells.
        /// </summary>
        private static readonly Dictionary<string, (int Rows, int Cols)> PlateFormats = new Dictionary<string, (int, int)>
        {
            { "6", (2, 3) }, { "12", (3, 4) }, { "24", (4, 6) }, { "48", (6, 8) }, { "96", (8, 12) }, { "384", (16, 24) }, { "1536", (32, 48) }
        };

        /// <summary>
        /// No step needs the service, the model or the user that ServiceSaveEntities hands in.
        /// </summary>
        public PostProcessor(ServiceSaveEntities service, Datamodel model, CurrentUser currentUser)
        {
        }

        /// <summary>
        /// A new plate without rows and columns takes them from its format.
        /// </summary>
        public void SinglePostGenerated(DynamicEntity entity)
        {
            if (entity.Table.FullName != "PnS_Plate" || entity.State != DynamicEntity.EntityState.Insert) return;

            var format = entity.Value("Format")?.ToString();
            if (format != null && PlateFormats.TryGetValue(format, out var size) && entity.Value("NRows") as int? == 0 && entity.Value("NCols") as int? == 0)
            {
                entity["NRows"] = size.Rows;
                entity["NCols"] = size.Cols;
            }
        }

        /// <summary>
        /// No entity class asks for a server-filled field at this step.
        /// </summary>
        public void AllPostReplaceIDAliases(Dictionary<string, string> idAliases, List<DynamicEntity> entitiesToInsert, List<DynamicEntity> entitiesToUpdate, IDatabaseAdapter adapter)
        {
        }

        /// <summary>
        /// With the real IDs known, a new plate without a barcode gets its ID as barcode.
        /// </summary>
        public void AllPostTranslateAliases(List<DynamicEntity> entitiesToInsert, List<DynamicEntity> entitiesToUpdate, IDatabaseAdapter adapter)
        {
            foreach (var plate in entitiesToInsert.Where(e => e.Table.FullName == "PnS_Plate" && string.IsNullOrEmpty(e.Value<string>("Barcode"))))
                plate["Barcode"] = plate.ID;
        }

        /// <summary>
        /// Saved users and access rows change what the cached users may do, so those users are
        /// read again.
        /// </summary>
        public void AllPostCommit(List<DynamicEntity> entitiesToInsert, List<DynamicEntity> entitiesToUpdate, IOblatecUserManager userManager)
        {
            var userIDs = entitiesToInsert.Concat(entitiesToUpdate)
                .Select(e => e.Table.FullName == "MD_User" ? e.ID : e.Table.Group == "RLS" ? e.Value("UserID")?.ToString() : null)
                .Where(id => id != null).Distinct().ToList();
            if (userIDs.Any()) userManager?.Refresh(userIDs);
        }
    }
}
