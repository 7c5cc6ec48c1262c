/*
 * Seeds a demo database with assay data: three request inboxes for departments D123, D234 and
 * D345, and two assay methods with their parameter and result fields. Both sets are JSON literals
 * held as constants. InitializeDatabase parses each one into a JObject and hands it to a single
 * ServiceSaveEntities instance, inboxes first and methods second. The class implements IDemoSetup,
 * so it is called through that interface with the data access manager, datamodel, current user
 * accessor and settings.
 */
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess.Managers;
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.Infrastructure;
using Oblatec.Core.Infrastructure.UserManagement;
using Oblatec.Core.Registry;
using Oblatec.Core.Settings;
using Oblatec.Demo.DemoManager;
using Oblatec.Modules.DataUpload;
using System;

namespace Oblatec.Demo.AssayDM
{
    public class DemoSetupAssayDM : IDemoSetup
    {

        /// <summary>
        /// Three RequestInbox entities, one for each department ID, each with status Completed and
        /// type Inbox. The name is the department ID with "_Assay" appended, for example D123 gives
        /// D123_Assay.
        /// </summary>
        public const string JSON_REQUEST_INBOXES = @"{
	""entities"": 
[
{
  ""eClass"": ""RequestInbox"",
  ""name"": ""D123_Assay"",
  ""departmentID"": ""D123"",
  ""description"": ""Biology Assay Dept"",
  ""status"": ""Completed"",
  ""type"": ""Inbox""
},
{
  ""eClass"": ""RequestInbox"",
  ""name"": ""D234_Assay"",
  ""departmentID"": ""D234"",
  ""description"": ""Pharmacology Assay Dept"",
  ""status"": ""Completed"",
  ""type"": ""Inbox""
},
{
  ""eClass"": ""RequestInbox"",
  ""name"": ""D345_Assay"",
  ""departmentID"": ""D345"",
  ""description"": ""Enzyme Assay Dept"",
  ""status"": ""Completed"",
  ""type"": ""Inbox""
}
]
}
";



        /// <summary>
        /// Eleven entities: two Method entries, each followed by its Field entries, four for
        /// ActivityAssayHZY and five for SolubilityAssay. A Field names its Method through
        /// subjectID, which is "#" plus that Method's idAlias, so renaming an idAlias means
        /// changing each matching subjectID. Every Parameter field is stored as ResultParameter and
        /// shown on the order form only. Every Result field is stored as ResultValue and shown in
        /// the result template only. The doubled backslashes in "Half Life \\(S\\)" become \( after
        /// JSON parsing, so the regex matches a literal "(S)".
        /// </summary>
        private const string JSON_METHODS = @"{

	""entities"": 
[
{
  ""eClass"": ""Method"",
  ""idAlias"": ""methodID"",
  ""name"": ""ActivityAssayHZY"",
  ""status"": ""Completed"",
  ""stepType"": ""Assay"",
  ""type"": ""Activity"",
  ""resultSubjectClass"": ""Sample"",
  ""allowUnknownFields"": true,
  ""requireAllSubjectIDs"": false,
  ""allowNewSubjectIDs"": true
},
{
  ""eClass"": ""Field"",
  ""name"": ""pH"",
  ""status"": ""Completed"",
  ""type"": ""Parameter"",
  ""subjectID"": ""#methodID"",
  ""subjectClass"": ""Method"",
  ""appliesTo"": ""Sample"",
  ""storage"": ""ResultParameter"",
  ""dataType"": ""Decimal"",
  ""mustValidate"": false,
  ""isRequired"": true,
  ""labelRegex"": ""pH"",
  ""inOrderForm"": true,
  ""inResultTemplate"": false
},
{
  ""eClass"": ""Field"",
  ""name"": ""BatchNo"",
  ""status"": ""Completed"",
  ""type"": ""Parameter"",
  ""subjectID"": ""#methodID"",
  ""subjectClass"": ""Method"",
  ""appliesTo"": ""Sample"",
  ""storage"": ""ResultParameter"",
  ""dataType"": ""Text"",
  ""mustValidate"": false,
  ""isRequired"": false,
  ""labelRegex"": ""Batch.*"",
  ""inOrderForm"": true,
  ""inResultTemplate"": false
},
{
  ""eClass"": ""Field"",
  ""name"": ""MaxActivity"",
  ""status"": ""Completed"",
  ""type"": ""Result"",
  ""subjectID"": ""#methodID"",
  ""subjectClass"": ""Method"",
  ""appliesTo"": ""Sample"",
  ""storage"": ""ResultValue"",
  ""dataType"": ""Float"",
  ""mustValidate"": false,
  ""isRequired"": false,
  ""labelRegex"": ""Max Activity"",
  ""inOrderForm"": false,
  ""inResultTemplate"": true
},
{
  ""eClass"": ""Field"",
  ""name"": ""HalfLife_S"",
  ""status"": ""Completed"",
  ""type"": ""Result"",
  ""subjectID"": ""#methodID"",
  ""subjectClass"": ""Method"",
  ""appliesTo"": ""Sample"",
  ""storage"": ""ResultValue"",
  ""dataType"": ""Float"",
  ""mustValidate"": false,
  ""isRequired"": false,
  ""labelRegex"": ""Half Life \\(S\\)"",
  ""inOrderForm"": false,
  ""inResultTemplate"": true
},
{
  ""eClass"": ""Method"",
  ""idAlias"": ""methodID2"",
  ""name"": ""SolubilityAssay"",
  ""status"": ""Completed"",
  ""type"": ""Activity"",
  ""stepType"": ""Assay"",
  ""resultSubjectClass"": ""Sample"",
  ""allowUnknownFields"": true,
  ""requireAllSubjectIDs"": false,
  ""allowNewSubjectIDs"": true
},
{
  ""eClass"": ""Field"",
  ""name"": ""pH"",
  ""status"": ""Completed"",
  ""type"": ""Parameter"",
  ""subjectClass"": ""Method"",
  ""subjectID"": ""#methodID2"",
  ""appliesTo"": ""Sample"",
  ""storage"": ""ResultParameter"",
  ""dataType"": ""Decimal"",
  ""mustValidate"": false,
  ""isRequired"": true,
  ""labelRegex"": ""pH"",
  ""inOrderForm"": true,
  ""inResultTemplate"": false
},
{
  ""eClass"": ""Field"",
  ""name"": ""EtOH_Conc"",
  ""status"": ""Completed"",
  ""type"": ""Parameter"",
  ""subjectClass"": ""Method"",
  ""subjectID"": ""#methodID2"",
  ""appliesTo"": ""Sample"",
  ""storage"": ""ResultParameter"",
  ""dataType"": ""Decimal"",
  ""mustValidate"": false,
  ""isRequired"": true,
  ""labelRegex"": ""EtOH"",
  ""inOrderForm"": true,
  ""inResultTemplate"": false
},
{
  ""eClass"": ""Field"",
  ""name"": ""BatchNo"",
  ""status"": ""Completed"",
  ""type"": ""Parameter"",
  ""subjectClass"": ""Method"",
  ""subjectID"": ""#methodID2"",
  ""appliesTo"": ""Sample"",
  ""storage"": ""ResultParameter"",
  ""dataType"": ""Text"",
  ""mustValidate"": false,
  ""isRequired"": false,
  ""labelRegex"": ""Batch.*"",
  ""inOrderForm"": true,
  ""inResultTemplate"": false
},
{
  ""eClass"": ""Field"",
  ""name"": ""Solubility"",
  ""status"": ""Completed"",
  ""type"": ""Result"",
  ""subjectClass"": ""Method"",
  ""subjectID"": ""#methodID2"",
  ""appliesTo"": ""Sample"",
  ""storage"": ""ResultValue"",
  ""dataType"": ""Float"",
  ""mustValidate"": false,
  ""isRequired"": false,
  ""labelRegex"": ""Solubility"",
  ""inOrderForm"": false,
  ""inResultTemplate"": true
},
{
  ""eClass"": ""Field"",
  ""name"": ""Precipitate"",
  ""status"": ""Completed"",
  ""type"": ""Result"",
  ""subjectClass"": ""Method"",
  ""subjectID"": ""#methodID2"",
  ""appliesTo"": ""Sample"",
  ""storage"": ""ResultValue"",
  ""dataType"": ""Text"",
  ""mustValidate"": false,
  ""isRequired"": false,
  ""labelRegex"": ""Precipitate"",
  ""inOrderForm"": false,
  ""inResultTemplate"": true
}
]
}
";

        /// <summary>
        /// Receives the ioc argument through the interface signature but does not use it.
        /// </summary>
        public void InitializeDatabase(IDataAccessManager dam, Datamodel model, IoCFactory ioc, ICurrentUserAccessor currentUserAccessor, SettingsRepository settings)
        {
            // A single saver is shared by both payloads, so inboxes and methods are written with
            // the same user and settings context.
            var saveEntities = new ServiceSaveEntities(dam, model, currentUserAccessor, settings, null, false);

            saveEntities.Save(JObject.Parse(DemoSetupAssayDM.JSON_REQUEST_INBOXES));

            // Each payload is parsed just before it is saved. If JSON_METHODS is malformed,
            // JObject.Parse throws here after the inboxes have already been saved.
            saveEntities.Save(JObject.Parse(DemoSetupAssayDM.JSON_METHODS));

        }

    }
}
