/*
 * Turns a JSON payload of entities and optional lookups into inserts and updates that run inside
 * one database transaction. Save drives the whole sequence. GenerateEntities parses each entity,
 * loads existing rows by ID and class, and sends each to GenerateInsert or GenerateUpdate.
 * QueryLookups resolves lookup aliases to real IDs, ReplaceIDAliases allocates IDs for '#'
 * placeholders, and TranslateAliases rewrites '#' references in string fields. The per-call lists
 * and dictionaries are rebuilt at the start of every Save, and the special field handler and post
 * processor get this instance at construction, while the public AddInsertEntity, AddUpdateEntity
 * and GenerateInsert let other code join the current batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess;
using Oblatec.Core.DataAccess.Adapters;
using Oblatec.Core.DataAccess.Managers;
using Oblatec.Core.DataAccess.Model;
using static Oblatec.Core.DataAccess.Model.Datamodel;
using Oblatec.Core.DataAccess.Queries;
using static Oblatec.Core.DataAccess.User;
using Oblatec.Core.Infrastructure;
using Oblatec.Core.Infrastructure.UserManagement;
using Oblatec.Core.Settings;
using Oblatec.Modules.DataUpload.Save;
using Oblatec.Modules.Files;

namespace Oblatec.Modules.DataUpload
{
    public class ServiceSaveEntities
    {
        /// <summary>
        /// Payload keys that SetFieldValues skips, unless the table has a column of that name that
        /// is not shared. The created, modified and version values among them are filled in by
        /// GenerateInsert and GenerateUpdate instead.
        /// </summary>
        public static List<string> IgnoreFields { get; } = new List<string>
        {
            "accessType",
            "id",
            "rank",
            "version",
            "eClass",
            "createdDate",
            "createdUtc",
            "createdBy",
            "modifiedDate",
            "modifiedBy",
            "modifiedUtc",
            "xRefs",
            "usedIn"
        };

        /// <summary>
        /// Incremented for every generated placeholder, both the "#AutoCreateID" IDs and the
        /// "#&lt;column&gt;" lookup aliases, so each placeholder made by this instance is distinct.
        /// It is never reset between Save calls.
        /// </summary>
        private int _idCounter;

        private readonly IDataAccessManager _dam;
        private readonly Datamodel _model;
        private readonly IOblatecUserManager _oblatecUserManager;
        /// <summary>
        /// When true, CheckInsertPermissions and CheckUpdatePermissions return at once.
        /// </summary>
        private readonly bool _syncMode;
        private readonly OblatecSettings.InstanceSettings _settings;
        private readonly CurrentUser _currentUser;

        private readonly SpecialFieldHandler _specialFieldHandler;
        private readonly EntityValidator _entityValidator;
        private readonly PostProcessor _postProcessor;

        /// <summary>
        /// Assigned by the using block in Save and used for every query, insert, update and ID
        /// allocation, so the methods that touch it only work during a Save call.
        /// </summary>
        private IDatabaseAdapter _adapter;
        /// <summary>
        /// Created by AddFile only when a file entity appears, then saved after the commit and
        /// disposed by Save.
        /// </summary>
        private OblatecDBContext _db;
        private FileManager _fileManager;

        /// <summary>
        /// _entities is the returned list. The two batch lists hold what gets written. _idAliases
        /// maps each alias to a real ID, and _lookups maps each alias to a query entity. Both
        /// dictionaries compare keys case-insensitively.
        /// </summary>
        private List<DynamicEntity> _entities;
        private List<DynamicEntity> _entitiesToUpdate;
        private List<DynamicEntity> _entitiesToInsert;
        private Dictionary<string, string> _idAliases;
        private Dictionary<string, DynamicEntity> _lookups;

        public ServiceSaveEntities(IDataAccessManager dam, Datamodel model, ICurrentUserAccessor currentUserAccessor, SettingsRepository settings,
            IOblatecUserManager oblatecUserManager = null, bool syncMode = false)
        {
            _dam = dam;
            _model = model;
            _oblatecUserManager = oblatecUserManager;
            _syncMode = syncMode;
            _settings = settings.GetInstanceSettings();
            _currentUser = currentUserAccessor.CurrentUser;

            _specialFieldHandler = new SpecialFieldHandler(this, _model);
            _entityValidator = new EntityValidator();
            _postProcessor = new PostProcessor(this, _model, _currentUser);
        }

        /// <summary>
        /// Expects a body like
        /// {"entities":[{"eClass":"Sample","id":"#a"}],"lookups":[{"alias":"#p","eClass":"Project","Name":"P1"}]},
        /// with keys matched without regard to case. The "lookups" key may be absent, and
        /// "entities" is required.
        /// </summary>
        public List<DynamicEntity> Save(JObject json)
        {
            var entitiesArray = json.GetValue("entities", StringComparison.InvariantCultureIgnoreCase);
            if (entitiesArray == null) throw new UserMessageException(ErrorCode.VALIDATION_REQUIRED_PROPERTY_MISSING, "entities-array must be set");
            var entitiesJson = entitiesArray.Value<JArray>();

            var lookupsArray = json.GetValue("lookups", StringComparison.InvariantCultureIgnoreCase);
            var lookupsJson = lookupsArray?.Value<JArray>();

            _entities = new List<DynamicEntity>();
            _entitiesToInsert = new List<DynamicEntity>();
            _entitiesToUpdate = new List<DynamicEntity>();
            _idAliases = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            _lookups = new Dictionary<string, DynamicEntity>(StringComparer.InvariantCultureIgnoreCase);

            using (_adapter = _dam.CreateAdapter())
            {
                try
                {
                    _adapter.BeginTransaction();

                    // Generation comes first because it fills the insert and update batches and
                    // can register "?" lookups in _lookups, which QueryLookups then resolves.
                    _entities.AddRange(GenerateEntities(entitiesJson));

                    // Must run before ReplaceIDAliases. That method rejects an entity placeholder
                    // already present in _idAliases, so a placeholder equal to a lookup alias
                    // fails there.
                    QueryLookups(lookupsJson);

                    // Only inserts carry '#' placeholder IDs. Updates were matched against
                    // existing rows and already hold real IDs.
                    ReplaceIDAliases(_entitiesToInsert);

                    _postProcessor.AllPostReplaceIDAliases(_idAliases, _entitiesToInsert, _entitiesToUpdate, _adapter);
                    // Both batches are translated only after every lookup and placeholder has an
                    // entry in _idAliases, so a reference to an entity in the same batch resolves
                    // either way.
                    TranslateAliases(_entitiesToInsert);
                    TranslateAliases(_entitiesToUpdate);
                    _postProcessor.AllPostTranslateAliases(_entitiesToInsert, _entitiesToUpdate, _adapter);

                    // Runs before any write, so a failure here is rolled back like every other
                    // exception in the try block.
                    _entityValidator.ValidateRequireAuditEventFields(_entitiesToInsert, _entitiesToUpdate);

                    _adapter.InsertEntities(_entitiesToInsert);
                    _adapter.UpdateEntities(_entitiesToUpdate);

                    // The database transaction commits before the file context saves, because
                    // SQLite locks the database for the open transaction. If SaveChanges fails,
                    // the committed transaction is not rolled back.
                    _adapter.CommitTransaction();
                    _db?.SaveChanges();

                    // An exception raised here reaches the catch block after the commit, where the
                    // rollback only happens if the adapter still reports a transaction.
                    _postProcessor.AllPostCommit(_entitiesToInsert, _entitiesToUpdate, _oblatecUserManager);
                }
                catch
                {
                    // Any failure before the commit, including the validation exceptions, undoes
                    // all inserts and updates in this batch.
                    if (_adapter.Transaction != null) _adapter.RollbackTransaction();
                    throw;
                }
                finally
                {
                    // _db stays null when no file entity was in the batch. Otherwise it is
                    // disposed whether the save succeeded or not.
                    _db?.Dispose();
                }
            }

            // Holds the request's entities in request order, plus any added through
            // AddInsertEntity with addToReturn.
            return _entities;
        }

        /// <summary>
        /// Works in two passes. First it parses every entity and collects those carrying a real ID.
        /// Then it loads the matching rows with one query per class and decides insert or update.
        /// For example, ids "#new1" and "abc" lead to "#new1" being skipped and "abc" being queried
        /// as "ABC".
        /// </summary>
        private List<DynamicEntity> GenerateEntities(JArray json)
        {
            var entities = new List<DynamicEntity>();
            var entitiesJson = new Dictionary<DynamicEntity, JObject>();
            var entitiesWithID = new List<DynamicEntity>();

            // A non-object element in the array makes this cast throw InvalidCastException.
            foreach (JObject entityJson in json)
            {
                var id = entityJson.GetValue("id", StringComparison.InvariantCultureIgnoreCase)?.Value<string>();
                var className = entityJson.GetValue("eClass", StringComparison.InvariantCultureIgnoreCase)?.Value<string>();
                if (string.IsNullOrEmpty(className)) throw new UserMessageException(ErrorCode.VALIDATION_REQUIRED_PROPERTY_MISSING, "eClass must be set in entity: " + entityJson);

                var table = _model.FindTable(className);
                if (!table.IsEntity) throw new UserMessageException("Cannot insert into: " + table.FullName);

                var entity = new DynamicEntity(table, DynamicEntity.EntityState.Query) { ID = id };
                entities.Add(entity);
                // Keeps each entity paired with its JSON for the second pass in
                // InsertOrUpdateEntities.
                entitiesJson.Add(entity, entityJson);

                // An empty ID or a '#' placeholder marks a new entity, so it is never looked up in
                // the database.
                if (string.IsNullOrEmpty(entity.ID) || entity.ID[0] == '#') continue;

                // Upper-cased so that the case-sensitive ID comparison in InsertOrUpdateEntities
                // matches the IDs as queried.
                entity.ID = entity.ID.ToUpperInvariant();
                entitiesWithID.Add(entity);
            }

            var dbEntities = LoadDBEntities(entitiesWithID);

            InsertOrUpdateEntities(entitiesJson, dbEntities);

            return entities;
        }

        /// <summary>
        /// Lets other code queue an extra insert into the current batch. With addToReturn, the
        /// entity also appears in the list Save returns.
        /// </summary>
        public void AddInsertEntity(DynamicEntity entity, bool addToReturn = false)
        {
            _entitiesToInsert.Add(entity);
            if (addToReturn) _entities.Add(entity);
        }

        public void AddUpdateEntity(DynamicEntity entity)
        {
            _entitiesToUpdate.Add(entity);
        }

        /// <summary>
        /// An entity becomes an update only when a loaded row has the same ID and an EClass equal
        /// to the entity's table name. Everything else is inserted, including a real ID with no
        /// matching row or a loaded row whose EClass differs.
        /// </summary>
        private void InsertOrUpdateEntities(Dictionary<DynamicEntity, JObject> entitiesJson, List<DynamicEntity> dbEntities)
        {
            foreach (var entityPair in entitiesJson)
            {
                var entity = entityPair.Key;
                var entityJson = entityPair.Value;

                var dbEntity = dbEntities.FirstOrDefault(e => e.ID.Equals(entity.ID) && e.Value("EClass").Equals(entity.Table.Name));
                if (dbEntity != null)
                {
                    _entitiesToUpdate.Add(GenerateUpdate(entity, dbEntity, entityJson));
                }
                else
                {
                    _entitiesToInsert.Add(GenerateInsert(entity, entityJson));
                }
            }
        }

        /// <summary>
        /// Issues one query per class name, with an "in" filter over all IDs of that class.
        /// Redacted rows are included, and the access type and EClass columns are returned because
        /// CheckUpdatePermissions and InsertOrUpdateEntities read them.
        /// </summary>
        private List<DynamicEntity> LoadDBEntities(List<DynamicEntity> entitiesWithID)
        {
            var results = new List<DynamicEntity>();

            foreach (var entitiesByEClass in entitiesWithID.GroupBy(e => e.Table.Name))
            {
                var table = entitiesByEClass.First().Table;
                var queryWithIDs = new QueryDefinition
                {
                    View = table,
                    IncludeRedacted = true,
                    FilterExpression = new QueryDefinition.Filter(new QueryDefinition.Field("ID"), "in", entitiesByEClass.Select(e => e.ID).ToList()),
                    IncludeAccessTypeColumn = true,
                    IncludeEClassColumn = true
                };

                var queryResult = _adapter.ExecuteQueryDefinition(queryWithIDs);

                results.AddRange(queryResult.Rows);
            }

            return results;
        }


        /* INSERT & UPDATE */

        public DynamicEntity GenerateInsert(DynamicEntity entity, JObject json = null)
        {
            // The audit fields are added before SetFieldValues. So a payload key naming one of
            // them that is not skipped hits the duplicate-field check instead of overriding it.
            entity.State = DynamicEntity.EntityState.Insert;

            CheckInsertPermissions(entity.Table);

            // For example, two entities without IDs get "#AutoCreateID0" and "#AutoCreateID1".
            // Because these start with '#', ReplaceIDAliases later allocates real IDs for them. A
            // table whose ID column is not a string type keeps the empty ID.
            if (string.IsNullOrEmpty(entity.ID) && entity.Table.FindColumn("ID").IsStringType) entity.ID = "#AutoCreateID" + _idCounter++;

            entity["eClass"] = entity.Table.Name;

            entity.Add("CreatedBy", _currentUser.ID);
            entity.Add("CreatedUtc", Now.Utc);
            entity.Add("CreatedDate", Now.Date);

            // Updateable tables start at Version 0, with the modified fields copied from the
            // created ones.
            if (entity.Table.IsUpdateable)
            {
                entity.Add("Version", 0);
                entity.Add("ModifiedBy", entity.Value("CreatedBy"));
                entity.Add("ModifiedUtc", entity.Value("CreatedUtc"));
                entity.Add("ModifiedDate", entity.Value("CreatedDate"));
            }

            if (json != null) SetFieldValues(json, entity);

            // These defaults run after the payload fields are set. When Name takes the ID, it can
            // be a '#' placeholder, which TranslateAliases later swaps for the allocated ID if
            // Name is a string field.
            FieldHelper.SetNotNullDefaultColumns(entity);
            FieldHelper.SetDefault(entity, "Name", entity.ID);
            FieldHelper.SetDefault(entity, "UserID", _currentUser.ID);
            FieldHelper.SetDefault(entity, "DepartmentID", _currentUser.DepartmentID);
            FieldHelper.SetDefault(entity, "Status", "Initial");
            FieldHelper.SetDefault(entity, "Type", "Other");
            FieldHelper.SetNullValueTypes(entity);

            // Does nothing unless the table is Core_File.
            AddFile(entity);

            // Post-processing comes before validation, so ValidateFields checks the post-processed
            // values.
            _postProcessor.SinglePostGenerated(entity);

            _entityValidator.ValidateFields(entity);

            return entity;
        }

        private DynamicEntity GenerateUpdate(DynamicEntity entity, DynamicEntity dbEntity, JObject json)
        {
            entity.State = DynamicEntity.EntityState.Update;

            // Checked against the loaded row, which carries the access type queried in
            // LoadDBEntities.
            CheckUpdatePermissions(entity, dbEntity);

            // Should always be set but just in case, is required for validation to pass.
            entity["eClass"] = entity.Table.Name;

            if (entity.Table.IsUpdateable)
            {
                // A body of exactly three properties carrying barcode or files is exempt from the
                // version check. Three means id, eClass and that one field, so
                // attaching a barcode or files needs no version, while any other partial update
                // must send one.
                if (json.Count != 3 || (json.GetValue("barcode", StringComparison.InvariantCultureIgnoreCase) == null && json.GetValue("files", StringComparison.InvariantCultureIgnoreCase) == null))
                {
                    var version = json.GetValue("version", StringComparison.InvariantCultureIgnoreCase)
                        ?.Value<int>();
                    if (version == null)
                        throw new UserMessageException(ErrorCode.VALIDATION_REQUIRED_PROPERTY_MISSING,
                            $"The version must be provided to update this entity.",
                            $"Get the version through /api/query/entity/{entity.Table.Name}/{entity.ID}");

                    // For example, payload version 4 against database version 5 throws the
                    // mismatch error, and a missing version throws the required-property error.
                    // The body {"id":"ABC","eClass":"Sample","barcode":"123"} skips both checks,
                    // while adding "name" makes four properties and requires the version.
                    var dbVersion = dbEntity.Value<int>("version");
                    if (version != dbVersion)
                        throw new UserMessageException(ErrorCode.VALIDATION_ILLEGAL_VALUE,
                            $"The database entity version and updated entity version does not match: {dbVersion} != {version}",
                            $"This is probably due to updates performed to the entity in the database after retrieval of the posted entity. Get the latest version through /api/query/entity/{entity.Table.Name}/{entity.ID}");
                }

                // Modified fields are refreshed only on updateable tables, so updates to other
                // tables carry no audit change.
                entity.Add("ModifiedBy", _currentUser.ID);
                entity.Add("ModifiedUtc", Now.Utc);
                entity.Add("ModifiedDate", Now.Date);
            }

            // Passing dbEntity lets SetFieldValues drop values that equal what is already stored.
            SetFieldValues(json, entity, dbEntity);

            _postProcessor.SinglePostGenerated(entity);

            _entityValidator.ValidateFields(entity);

            return entity;
        }

        /// <summary>
        /// Applies each payload key in turn. ID and eClass are always skipped, ignore-list keys are
        /// skipped, and a field already present throws. The special field handler may consume a
        /// key, and a foreign-key value starting with "?" becomes a lookup by Name. Any other value
        /// is converted and added, and keys with no column are never added.
        /// </summary>
        private void SetFieldValues(JObject json, DynamicEntity entity, DynamicEntity dbEntity = null)
        {
            foreach (var fieldPair in json)
            {
                var fieldName = fieldPair.Key;
                var fieldValue = fieldPair.Value;
                var column = entity.Table.Columns.FirstOrDefault(c => c.Name.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase));

                // Because && binds tighter than ||, the ignore list applies only when the column
                // is missing or shared. For example, "rank" with no column is skipped, but "rank"
                // backed by an unshared column is kept.
                if (fieldName.Equals("ID", StringComparison.InvariantCultureIgnoreCase) ||
                    fieldName.Equals("eClass", StringComparison.InvariantCultureIgnoreCase) ||
                    (column == null || column.IsShared) && IgnoreFields.Contains(fieldName, StringComparer.InvariantCultureIgnoreCase)) continue;

                // Catches a field that is already set, such as an audit field added by
                // GenerateInsert or GenerateUpdate.
                if (entity.HasField(fieldName)) throw new UserMessageException(ErrorCode.VALIDATION_ILLEGAL_VALUE, $"Duplicate field: {fieldName} in entity: {json}");

                if (_specialFieldHandler.HandleField(entity, column, fieldName, fieldValue))
                    continue;

                // For example, CustomerID with the value "?Lab A" gets the alias "#CustomerID7"
                // and a lookup on the foreign table with Name "Lab A". QueryLookups resolves the
                // alias, and TranslateAliases writes the found ID into the field.
                if (!string.IsNullOrEmpty(column?.ForeignKeyTo) && !string.IsNullOrEmpty(fieldValue.Value<string>()) && fieldValue.Value<string>().StartsWith("?"))
                {
                    var refAlias = "#" + column.Name + _idCounter++;
                    _lookups.Add(refAlias, new DynamicEntity(_model.FindTable(column.ForeignKeyTo), DynamicEntity.EntityState.Query)
                    {
                        {"Name", fieldValue.Value<string>().Substring(1)}
                    });
                    entity.Add(fieldName, refAlias);
                    continue;
                }

                var value = FieldHelper.GetFieldValue(column, fieldValue);

                var dbValue = dbEntity?.Value(fieldName);
                // On updates, a value is skipped when its string form equals the stored one, for
                // example a stored 5 and a posted "5". It is also skipped when both are null, or
                // when the key has no column.
                if (entity.State == DynamicEntity.EntityState.Update && (dbValue != null && value != null && dbValue.ToString().Equals(value.ToString()) || value == dbValue || column == null)) continue;

                if (column != null) entity.Add(fieldName, value);
            }
        }


        /* LOOKUPS - query for ID based on field values */

        private void QueryLookups(JArray json)
        {
            // Every key besides alias and eClass becomes an equality filter. For example,
            // {"alias":"#s","eClass":"Sample","Name":"S1"} queries the Sample ID where Name equals
            // "S1".
            if (json != null)
            {
                foreach (JObject lookupDefinition in json)
                {
                    var alias = lookupDefinition.GetValue("alias", StringComparison.InvariantCultureIgnoreCase);
                    var eClassName = lookupDefinition.GetValue("eClass", StringComparison.InvariantCultureIgnoreCase);

                    // The alias must be present and start with '#', because only '#' values are
                    // translated.
                    if (alias?.Value<string>()?.StartsWith('#') != true || eClassName == null) throw new UserMessageException(ErrorCode.VALIDATION_REQUIRED_PROPERTY_MISSING, "alias and eClass must be set, and alias must start with a '#' in lookup: " + lookupDefinition);

                    var lookupEntity = new DynamicEntity(_model.FindTable(eClassName.Value<string>()), DynamicEntity.EntityState.Query);
                    foreach (var fieldPair in lookupDefinition)
                    {
                        if (fieldPair.Key.Equals("alias", StringComparison.InvariantCultureIgnoreCase) || fieldPair.Key.Equals("eClass", StringComparison.InvariantCultureIgnoreCase)) continue;

                        lookupEntity[fieldPair.Key] = fieldPair.Value;
                    }
                    // Dictionary.Add throws when the alias is already registered, whether by
                    // another lookup definition or by a "?" field.
                    _lookups.Add(alias.Value<string>(), lookupEntity);
                }
            }

            // Covers both explicit lookups and those registered by "?" fields. The filters are
            // ANDed, values are compared as strings, and each lookup must match exactly one row.
            foreach (var lookupPair in _lookups)
            {
                var queryDefinition = new QueryDefinition {View = lookupPair.Value.Table};
                queryDefinition.Columns.Add(new QueryDefinition.Field("ID"));
                foreach (var fieldPair in lookupPair.Value)
                    queryDefinition.AddFilter(new QueryDefinition.Filter(new QueryDefinition.Field(fieldPair.Key), "eq", fieldPair.Value.ToString()), "AND");

                var lookupResult = _adapter.ExecuteQueryDefinition(queryDefinition);

                if (lookupResult.Total == 0) throw new UserMessageException(ErrorCode.VALIDATION_ILLEGAL_VALUE, $"could not find matching entity for lookup: {lookupPair}");
                if (lookupResult.Total > 1) throw new UserMessageException(ErrorCode.VALIDATION_ILLEGAL_VALUE, $"more than one entity matches lookup: {lookupPair}");

                _idAliases.Add(lookupPair.Key, lookupResult.Rows[0].ID);
            }
        }

        /// <summary>
        /// Asks the adapter for as many IDs per class as there are placeholders, then hands them
        /// out in order. For example, three Sample inserts "#a", "#b" and "#c" request a count of 3
        /// and map to Get(0), Get(1) and Get(2).
        /// </summary>
        private void ReplaceIDAliases(List<DynamicEntity> entities)
        {
            var generateNewIDs = entities
                .Where(e => e.ID?.StartsWith('#') == true);

            var groupedEntities = generateNewIDs.GroupBy(e => e.Table).Select(group => new CreatedIDs
                { EClass = group.Key.Name, Count = group.Count() });

            var createdIDs = _adapter.CreateIDs(groupedEntities.ToList());

            var currentIDCounter = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var entity in generateNewIDs)
            {
                var alias = entity.ID;
                // Also rejects a placeholder that matches a lookup alias, and the comparison
                // ignores case.
                if (_idAliases.ContainsKey(alias)) throw new UserMessageException(ErrorCode.VALIDATION_ILLEGAL_VALUE, $"The alias: {alias} has been used twice, e.g. in entity: {entity}");
                // The alias first maps to itself, and it keeps that mapping when the adapter
                // returned no IDs for its class.
                _idAliases[alias] = alias;

                var matchingIDs = createdIDs.FirstOrDefault(c => c.EClass == entity.Table.Name);
                if (matchingIDs == null) continue;

                var count = 0;
                // The first entity of a class uses index 0, and each later one uses the next
                // index.
                if (currentIDCounter.ContainsKey(entity.Table.Name)) count = currentIDCounter[entity.Table.Name] + 1;
                currentIDCounter[entity.Table.Name] = count;

                _idAliases[alias] = matchingIDs.Get(count);
            }
        }

        /// <summary>
        /// Only fields whose value is a known alias are rewritten. A '#' value with no entry in
        /// _idAliases is left as it was. For example, ParentID "#a" becomes the ID allocated for
        /// "#a".
        /// </summary>
        private void TranslateAliases(List<DynamicEntity> entities)
        {
            foreach (var entity in entities.Where(e => e.Table.Columns.Any(c => ShouldReplaceAliasValue(e, c))))
            foreach (var column in entity.Table.Columns.Where(c => ShouldReplaceAliasValue(entity, c)))
            {
                var value = entity.Value<string>(column.Name);
                if (_idAliases.ContainsKey(value)) entity[column.Name] = _idAliases[value];
            }
        }

        private bool ShouldReplaceAliasValue(DynamicEntity entity, Column column)
        {
            // JSON-typed columns are excluded, so a JSON string starting with '#' is never treated
            // as an alias.
            return column.IsStringType && column.Type != "JSON" && entity.HasField(column.Name) && entity.Value<string>(column.Name)?.StartsWith('#') == true;
        }


        /* FILE HANDLING */

        private void AddFile(DynamicEntity file)
        {
            // The file context and manager are created on the first file entity and reused for
            // later ones in the batch.
            if (file.Table.FullName != "Core_File") return;
            if (_db == null) _db = _dam.CreateEFContext();
            if (_fileManager == null) _fileManager = new FileManager(_db);

            var fileEntity = new File
            {
                MediaType = file.Value<string>("mediaType"),
                SubjectClass = file.Value<string>("subjectClass"),
                SubjectID = file.Value<string>("subjectID"),
                Content = file.Value<byte[]>("content"),
                ResultSetID = file.Value<string>("ResultSetID"),
                Position = file.Value<string>("Position"),
                Type = file.Value<string>("Type"),
                Name = file.Value<string>("Name")
            };

            // After the content is stored, the row keeps only the storage references and size, and
            // the raw bytes are removed from the entity before insert.
            _fileManager.AddToStorage(fileEntity);

            file["externalID"] = fileEntity.ExternalID;
            file["ExternalSystem"] = fileEntity.ExternalSystem;
            file["ExternalURI"] = fileEntity.ExternalURI;
            file["size"] = fileEntity.Size;
            file.Remove("content");
        }


        /// <summary>
        /// Skipped in sync mode. MD_User can never be inserted here. Scopes other than the three
        /// listed pass without a check.
        /// </summary>
        private void CheckInsertPermissions(Table table)
        {
            if (_syncMode) return;

            if (table.FullName == "MD_User")
                throw new UserMessageException(ErrorCode.VALIDATION_ILLEGAL_VALUE, "This entity cannot be inserted through /api/entity: " + table.Name);

            switch (table.WriteAccessScope)
            {
                case "Admin":
                    if (!_currentUser.IsAdmin) throw new UserMessageException(ErrorCode.OBLATEC_PERMISSION_DENIED, "Only Admins can insert this entity: " + table.Name);
                    break;
                case "DataManager":
                    if (!_currentUser.Roles.Any(r => r.Role.Equals(UserRole.DATA_MANAGER))) throw new UserMessageException(ErrorCode.OBLATEC_PERMISSION_DENIED, "Only Admins or DataManagers can insert this entity: " + table.Name);
                    break;
                case "None":
                    throw new UserMessageException(ErrorCode.OBLATEC_PERMISSION_DENIED, "No one can insert this entity: " + table.Name);
            }
        }

        /// <summary>
        /// Skipped in sync mode. The row must have been loaded with "Write" access. Regulated
        /// instances block Template edits, and File rows can never be updated.
        /// </summary>
        private void CheckUpdatePermissions(DynamicEntity entity, DynamicEntity dbEntity)
        {
            if (_syncMode) return;

            if (!dbEntity.Value<string>("accessType").Equals("Write", StringComparison.InvariantCultureIgnoreCase))
                throw new UserMessageException(ErrorCode.OBLATEC_PERMISSION_DENIED, $"The currently logged on user does not have permissions to edit this entity.");

            if (_settings.Regulated && entity.Table.Name == "Template")
                throw new UserMessageException(ErrorCode.REGULATED_ERROR_UPDATE_TEMPLATES, "Templates cannot be edited through the API on regulated instances.", "Use the /api/sync API for performing updates of templates.");

            if (entity.Table.Name == "File")
                throw new UserMessageException(ErrorCode.VALIDATION_ILLEGAL_VALUE, "Files are immutable and cannot be updated once uploaded.");
        }
    }
}
