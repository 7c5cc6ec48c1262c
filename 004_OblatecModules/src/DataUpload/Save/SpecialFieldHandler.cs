using System;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess.Model;
using static Oblatec.Core.DataAccess.Model.Datamodel;
using Oblatec.Core.DataAccess.Queries;

namespace Oblatec.Modules.DataUpload.Save
{
    /// <summary>
    /// Takes the fields of a saved entity that are not plain column values: idAlias, auditEvents,
    /// files and the content of a file.
    /// </summary>
    public class SpecialFieldHandler
    {
        private readonly ServiceSaveEntities _service;
        private readonly Datamodel _model;

        public SpecialFieldHandler(ServiceSaveEntities service, Datamodel model)
        {
            _service = service;
            _model = model;
        }

        /// <summary>
        /// True when the field was taken here and is no column value of the entity.
        /// </summary>
        public bool HandleField(DynamicEntity entity, Column column, string fieldName, JToken value)
        {
            if (column != null) return false;

            switch (fieldName.ToLowerInvariant())
            {
                case "idalias":
                    // The new entity's ID becomes the '#' alias, so the other entities of the
                    // save can refer to it and it is given a real ID with the rest.
                    if (entity.State == DynamicEntity.EntityState.Insert) entity.ID = "#" + value.Value<string>();
                    return true;
                case "auditevents":
                    AddSubjectRows(entity, "AuditEvent", value);
                    return true;
                case "files":
                    AddSubjectRows(entity, "File", value);
                    return true;
                case "content":
                    if (entity.Table.FullName != "Core_File") return false;
                    entity["content"] = Convert.FromBase64String(value.Value<string>());
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Queues one row of the table for each item, with the entity as its subject unless the
        /// item names another. A new entity's idAlias is its ID wherever it stands in its JSON.
        /// </summary>
        private void AddSubjectRows(DynamicEntity entity, string tableName, JToken items)
        {
            var table = _model.FindTable(tableName);
            var idAlias = ((JObject)items.Parent.Parent).GetValue("idAlias", StringComparison.InvariantCultureIgnoreCase);
            var subjectID = idAlias != null && entity.State == DynamicEntity.EntityState.Insert ? "#" + idAlias.Value<string>() : entity.ID;
            foreach (JObject item in items)
            {
                var json = (JObject)item.DeepClone();
                if (json.GetValue("subjectID", StringComparison.InvariantCultureIgnoreCase) == null) json["subjectID"] = subjectID;
                if (json.GetValue("subjectClass", StringComparison.InvariantCultureIgnoreCase) == null) json["subjectClass"] = entity.Table.Name;
                _service.AddInsertEntity(_service.GenerateInsert(new DynamicEntity(table), json), true);
            }
        }
    }
}
