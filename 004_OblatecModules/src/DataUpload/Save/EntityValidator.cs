/*
 * Checks a dynamic entity against its table's column metadata before saving and throws a
 * UserMessageException that names the offending fields and the entity. ValidateFields runs three
 * checks in a fixed order: unknown fields, required columns left null, and string lengths. The
 * first check that fails throws, so later checks never run. ValidateRequireAuditEventFields works
 * on a whole batch instead. It requires every update that touches an audit-flagged column to have
 * a matching audit-event entity among the inserts.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatec.Core.DataAccess;
using static Oblatec.Core.DataAccess.Model.Datamodel;
using Oblatec.Core.DataAccess.Queries;
using Oblatec.Core.Infrastructure;

namespace Oblatec.Modules.DataUpload.Save {

  /// <summary>
  /// Contains all the validators when saving any type of entity.
  /// </summary>
  public class EntityValidator {

    public void ValidateFields(DynamicEntity entity) {
      ValidateNotRecognizedFields(entity);
      ValidateNotNullFields(entity);
      ValidateFieldSizes(entity);
    }

    private void ValidateNotRecognizedFields(DynamicEntity entity) {
      // Column names are matched case-insensitively, and "eClass" is exempt. A key with a null
      // value is never reported, even if no column has that name.
      var fieldsNotFound =
          entity.Keys
              .Where(k => k != "eClass" && entity.Value(k) != null)
              .Where(k => !entity.Table.Columns.Any(c => c.Name.Equals(k, System.StringComparison.InvariantCultureIgnoreCase)));
      if (fieldsNotFound.Any()) {
        throw new UserMessageException(ErrorCode.NotFound, "Field(s) not recognized: " + string.Join(",", fieldsNotFound) + " in entity: " + entity);
      }
    }

    private void ValidateNotNullFields(DynamicEntity entity) {
      var missingFields =
          entity.Table.Columns
              .Where(c => !ServiceSaveEntities.IgnoreFields.Contains(c.Name, System.StringComparer.InvariantCultureIgnoreCase))
              .Where(c => !c.AllowNull);

      // On Update, only fields that are present and explicitly null fail; absent fields are kept
      // as stored. On Insert, a column fails when it has no default and is absent or null. In any
      // other state the list is not narrowed, so every non-null, non-ignored column is reported.
      if (entity.State == DynamicEntity.EntityState.Update) {
        missingFields = missingFields.Where(c => entity.HasField(c.Name) && entity.Value(c.Name) == null);
      } else if (entity.State == DynamicEntity.EntityState.Insert) {
        missingFields = missingFields.Where(c => string.IsNullOrEmpty(c.DefaultValue) && (!entity.HasField(c.Name) || entity.Value(c.Name) == null));
      }

      if (missingFields.Any()) {
        throw new UserMessageException(ErrorCode.NotFound, "NULL not allowed in the following field(s): " + string.Join(", ", missingFields.Select(c => c.Name)) + " in entity: " + entity);
      }
    }

    /// <summary>
    /// An update needs an audit event when it carries any RequireAuditEvent column, even with a
    /// null value. Matching uses exact string equality of SubjectID to the entity ID and of
    /// SubjectClass to its eClass.
    /// </summary>
    public void ValidateRequireAuditEventFields(List<DynamicEntity> entitiesToInsert, List<DynamicEntity> entitiesToUpdate) {
      var entitiesWithAuditableFieldUpdate = entitiesToUpdate
          .Where(e => e.Table.Columns.Any(c => c.RequireAuditEvent && e.HasField(c.Name)));

      // Returning early skips scanning the inserts when no update needs auditing.
      if (!entitiesWithAuditableFieldUpdate.Any()) return;

      var auditEvents = entitiesToInsert.Where(e => e.Table.FullName == "Log_AuditEvent");
      var entitiesNotUpdatedWithAuditEvent = entitiesWithAuditableFieldUpdate.Where(
          e => !auditEvents.Any(
              ae => ae.Value<string>("SubjectID") == e.ID && ae.Value<string>("SubjectClass") == e.Value<string>("eClass")));

      if (entitiesNotUpdatedWithAuditEvent.Any()) {
        throw new UserMessageException(ErrorCode.NotFound,
                                       "Cannot update the following entities, as one of the updated fields are missing an AuditEvent: " + string.Join(", ", entitiesNotUpdatedWithAuditEvent),
                                       "Add an AuditEvent through the auditEvents array, e.g.: { eClass: 'Experiment', id: 'SomeID', auditEvents: [{ report: 'Changed...' }] }");
      }
    }

    /// <summary>
    /// Only string columns with a numeric Size are checked, which excludes MAX and empty sizes.
    /// Values starting with '#' are skipped. For example, with Size "50", a 51-character value is
    /// reported, while a 50-character one passes.
    /// </summary>
    private void ValidateFieldSizes(DynamicEntity entity) {
      var sizeableTableColumnsWithValues =
          entity.Table.Columns
              .Where(c => c.IsStringType && !string.IsNullOrEmpty(c.Size) && !c.Size.Equals("MAX", System.StringComparison.InvariantCultureIgnoreCase))
              .Where(c => entity.HasField(c.Name) && !string.IsNullOrEmpty(entity.Value<string>(c.Name)) && entity.Value<string>(c.Name)[0] != '#')
              .Select(c => new { Size = int.Parse(c.Size), c.Name });

      var exceedingFields = sizeableTableColumnsWithValues.Where(c => entity.Value<string>(c.Name).Length > c.Size);
      if (exceedingFields.Any()) {
        throw new UserMessageException(ErrorCode.NotFound, "The size of the values of the following field(s) are too large: " + string.Join(", ", exceedingFields.Select(c => c.Name)) + " in entity: " + entity);
      }
    }
  }
}
