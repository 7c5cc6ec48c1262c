/*
 * Builds a list of new entities and status changes that callers fill by chaining, since each Add
 * method returns the same instance. NewEntity wraps an entity and exposes only its EClass and ID
 * for JSON output. CheckID records each ID it is given and raises a UserMessageException when an
 * ID repeats within the same instance.
 */
using Newtonsoft.Json;
using Oblatec.Core.DataAccess.Entities;
using Oblatec.Core.Infrastructure;
using System.Collections.Generic;

namespace Oblatec.Core.DataAccess
{
    public class DataChanges
    {
        public List<NewEntity> NewEntities { get; set; }

        public List<StatusChange> StatusChanges { get; set; }

        /// <summary>
        /// IDs already passed to CheckID by this instance; the list starts empty for each new
        /// DataChanges.
        /// </summary>
        List<string> idsInUse = new List<string>();


        // Check IDs to ensure uniqueness
        private void CheckID(string id)
        {
            // Contains is a linear, case-sensitive scan, so "a1" and "A1" count as different IDs.
            if (idsInUse.Contains(id))
            {
                throw new UserMessageException("Duplicate ID: " + id, "");
            }
            idsInUse.Add(id);
        }

        public DataChanges()
        {
            NewEntities = new List<NewEntity>();
            StatusChanges = new List<StatusChange>();
        }

        public class NewEntity
        {
            /// <summary>
            /// EClass and ID read through Entity, so reading them throws when Entity is null, as
            /// after the parameterless constructor.
            /// </summary>
            public string EClass => Entity.EClass;
            public string ID => Entity.ID;

            /// <summary>
            /// Keeps the wrapped entity out of serialized output, which then holds only EClass and
            /// ID.
            /// </summary>
            [JsonIgnore]
            public IBasicEntity Entity { get; set; }

            public NewEntity() { }
            public NewEntity(IBasicEntity entity)
            {
                Entity = entity;
            }
        }

        public class StatusChange
        {
            public string EntityClass { get; set; }
            public string ID { get; set; }
            public string OldStatus { get; set; }
            public string NewStatus { get; set; }
        }

        public DataChanges AddNew(Entity entity)
        {
            NewEntities.Add(new NewEntity(entity));
            return this;
        }

        public DataChanges AddNewList(List<Entity> entities)
        {
            foreach (var entity in entities)
            {
                AddNew(entity);
            }
            return this;
        }

        public DataChanges AddStatusChange(string entityClass, string id, string oldStatus, string newStatus)
        {
            StatusChanges.Add(new StatusChange
            {
                EntityClass = entityClass,
                ID = id,
                OldStatus = oldStatus,
                NewStatus = newStatus
            });
            return this;
        }
    }
}
