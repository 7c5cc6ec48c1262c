using System;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using Oblatec.Core.DataAccess.Entities;
using Oblatec.Core.Infrastructure;
using Rebus.Bus;

namespace Oblatec.Core.DataAccess
{
    /// <summary>
    /// This is the database class for the Oblatec Solution
    /// </summary>
    /**
    * class {
    *        "extends": "BaseDBContext",
    *        "group": "data-access"
    *        }
    * args {
    *      "bus":"IBus::Rebus.Bus.IBus",
    *      "settings": "OblatecSettings",
    *      "currentUserAccessor": "ICurrentUserAccessor"
    *      }
    */
    public class OblatecDBContext : BaseDBContext
    {
        /// <summary>
        /// Constructor for Oblatec Database Context
        /// </summary>
        /// <param name="bus">The IBus implementation to use</param>
        /// <param name="settings">The OblatecSettings object</param>
        /// <param name="currentUserAccessor">The ICurrentUserAccessor implementation to use</param>
        public OblatecDBContext(IBus bus, OblatecSettings settings, ICurrentUserAccessor currentUserAccessor) : base(bus, settings, currentUserAccessor)
        {            
        }
        
        /// <summary>
        /// A list off all of the projects in the database
        /// </summary>
        /**
        * field {
        *        "name": "Projects"
        *      }
        */
        public DbSet<Project> Projects { get; set; }

        /// <summary>
        /// A list of all the departments in the database
        /// </summary>
        /**
        * field {
        *        "name": "Departments"
        *      }
        */
        public DbSet<Department> Departments { get; set; }

        /// <summary>
        /// A list of all of the users in the database
        /// </summary>
        /**
        * field {
        *        "name": "Users"
        *      }
        */
        public DbSet<User> Users { get; set; }
        /// <summary>
        /// A list of all of the user Logons in the database
        /// </summary>
        /**
        * field {
        *        "name": "UserLogons"
        *      }
        */
        public DbSet<UserLogon> UserLogons { get; set; }
        /// <summary>
        /// A list of all of the API Keys in the database
        /// </summary>
        /**
        * field {
        *        "name": "ApiKeys"
        *      }
        */
        public DbSet<ApiKey> ApiKeys { get; set; }
        /// <summary>
        /// A list of all of the department Access Matrix in the database
        /// </summary>
        /**
        * field {
        *        "name": "DeptAccessMatrix"
        *      }
        */
        public DbSet<DeptAccessMatrix> DeptAccessMatrix { get; set; }
        /// <summary>
        /// A list of all of the project Access Matrix in the database
        /// </summary>
        /**
        * field {
        *        "name": "ProjectAccessMatrix"
        *      }
        */
        public DbSet<ProjectAccessMatrix> ProjectAccessMatrix { get; set; }
        /// <summary>
        /// A list of all of the Roles Access Matrix in the database
        /// </summary>
        /**
        * field {
        *        "name": "RoleAccessMatrix"
        *      }
        */
        public DbSet<RoleAccessMatrix> RoleAccessMatrix { get; set; }
        /// <summary>
        /// A list of all of the Error logs in the database
        /// </summary>
        /**
        * field {
        *        "name": "Errors"
        *      }
        */
        public DbSet<Error> Errors { get; set; }

        /// <summary>
        /// A list of all the audit events in the database
        /// </summary>
        /**
        * field {
        *        "name": "AuditEvents"
        *      }
        */
        public DbSet<AuditEvent> AuditEvents { get; set; }
        /// <summary>
        /// A list of the installed Plugins
        /// </summary>
        /**
        * field {
        *        "name": "Apps"
        *      }
        */
        public DbSet<App> Apps { get; set; }
        /// <summary>
        /// A list of the resources for a plugin
        /// </summary>
        /**
        * field {
        *        "name": "AppResources"
        *      }
        */
        public DbSet<AppResource> AppResources { get; set; }
        /// <summary>
        /// A list of all the Collection in the database
        /// </summary>
        /**
        * field {
        *        "name": "Collections"
        *      }
        */
        public DbSet<Collection> Collections { get; set; }

        /// <summary>
        /// A Collection Item in the database
        /// </summary>
        /**
        * field {
        *        "name": "CollItems"
        *      }
        */
        public DbSet<CollItem> CollItems { get; set; }
        /// <summary>
        /// All of the Notes in the database
        /// </summary>
        /**
        * field {
        *        "name": "Notes"
        *      }
        */
        public DbSet<Note> Notes { get; set; }
        /// <summary>
        /// All the Customers in the database
        /// </summary>
        /**
        * field {
        *        "name": "Customers"
        *      }
        */
        public DbSet<Customer> Customers { get; set; }

        /// <summary>
        /// The Raw File contents
        /// </summary>
        /**
        * field {
        *        "name": "FileContents"
        *      }
        */
        public DbSet<FileContent> FileContents { get; set; }
        /// <summary>
        /// All the files in the database
        /// </summary>
        /**
        * field {
        *        "name": "Files"
        *      }
        */
        public DbSet<File> Files { get; set; }
        /// <summary>
        /// A list of all of the messages in the database
        /// </summary>
        /**
        * field {
        *        "name": "Messages"
        *      }
        */
        public DbSet<Message> Messages { get; set; }
        /// <summary>
        /// A list of all of the message threads in the database
        /// </summary>
        /**
        * field {
        *        "name": "MessageThreads"
        *      }
        */
        public DbSet<MessageThread> MessageThreads { get; set; }
        /// <summary>
        /// A list of all of the Options in the database
        /// </summary>
        /**
        * field {
        *        "name": "Options"
        *      }
        */
        public DbSet<Option> Options { get; set; }
        /// <summary>
        /// A list of all of the Form Templates in the database
        /// </summary>
        /**
        * field {
        *        "name": "Templates"
        *      }
        */
        public DbSet<Template> Templates { get; set; }
        /// <summary>
        /// A list of the Template Department assignments in the database
        /// </summary>
        /**
        * field {
        *        "name": "TemplateDepartments"
        *      }
        */
        public DbSet<Template_Department> TemplateDepartments { get; set; }
        /// <summary>
        /// A list of the template project assignments in the database
        /// </summary>
        /**
        * field {
        *        "name": "TemplateProjects"
        *      }
        */
        public DbSet<Template_Project> TemplateProjects { get; set; }

        /// <summary>
        /// The user preferences in the database
        /// </summary>
        /**
        * field {
        *        "name": "UserPreferences"
        *      }
        */
        public DbSet<UserPreferences> UserPreferences { get; set; }
        /// <summary>
        /// The Ex references in the database
        /// </summary>
        /**
        * field {
        *        "name": "XRefs"
        *      }
        */
        public DbSet<XRef> XRefs { get; set; }
        /// <summary>
        /// A list of all of the the Dashboard Configurations in the database
        /// </summary>
        /**
        * field {
        *        "name": "Dashboards"
        *      }
        */
        public DbSet<Dashboard> Dashboards { get; set; }
        /// <summary>
        /// A list of all of the subscriptions in the database
        /// </summary>
        /**
        * field {
        *        "name": "Subscriptions"
        *      }
        */
        public DbSet<Subscription> Subscriptions { get; set; }
        /// <summary>
        /// A list of all animals used in the database
        /// </summary>
        /**
        * field {
        *        "name": "Animals"
        *      }
        */
        public DbSet<Animal> Animals { get; set; }

        /// <summary>
        /// A list of all animal groups in the database
        /// </summary>
        /**
        * field {
        *        "name": "AnimalGroups"
        *      }
        */
        public DbSet<AnimalGroup> AnimalGroups { get; set; }

        /// <summary>
        /// A list of the doses for an animal group
        /// </summary>
        /**
        * field {
        *        "name": "AnimalGroupDoses"
        *      }
        */
        public DbSet<AnimalGroupDose> AnimalGroupDoses { get; set; }
        /// <summary>
        /// A list of the animal types in the database
        /// </summary>
        /**
        * field {
        *        "name": "AnimalTypes"
        *      }
        */
        public DbSet<AnimalType> AnimalTypes { get; set; }
        /// <summary>
        /// A list of the Batches in the database
        /// </summary>
        /**
        * field {
        *        "name": "Batches"
        *      }
        */
        public DbSet<Batch> Batches { get; set; }
        /// <summary>
        /// A list of the batch items in the database
        /// </summary>
        /**
        * field {
        *        "name": "BatchContents"
        *      }
        */
        public DbSet<BatchContent> BatchContents { get; set; }
        /// <summary>
        /// A list of the Donors in the database
        /// </summary>
        /**
        * field {
        *        "name": "Donors"
        *      }
        */
        public DbSet<Donor> Donors { get; set; }
        /// <summary>
        /// A list of the fermentations in the database
        /// </summary>
        /**
        * field {
        *        "name": "Fermentations"
        *      }
        */
        public DbSet<Fermentation> Fermentations { get; set; }
        /// <summary>
        /// All of the instruments used in the lab
        /// </summary>
        /**
        * field {
        *        "name": "Instruments"
        *      }
        */
        public DbSet<Instrument> Instruments { get; set; }
        /// <summary>
        /// A set of plates in the database
        /// </summary>
        /**
        * field {
        *        "name": "Plates"
        *      }
        */
        public DbSet<Plate> Plates { get; set; }
        /// <summary>
        /// A list of the plates i the database
        /// </summary>
        /**
        * field {
        *        "name": "PlateLayers"
        *      }
        */
        public DbSet<PlateLayer> PlateLayers { get; set; }
        /// <summary>
        /// A list of all the plates and sub plates in the database
        /// </summary>
        /**
        * field {
        *        "name": "PlateParents"
        *      }
        */
        public DbSet<PlateParent> PlateParents { get; set; }
        /// <summary>
        /// A list of all the samples in the database
        /// </summary>
        /**
        * field {
        *        "name": "Samples"
        *      }
        */
        public DbSet<Sample> Samples { get; set; }
        /// <summary>
        /// a list of the storage locations in the database
        /// </summary>
        /**
        * field {
        *        "name": "StorageLocations"
        *      }
        */
        public DbSet<Location> StorageLocations { get; set; }
        /// <summary>
        /// A list of the storage systems in the database
        /// </summary>
        /**
        * field {
        *        "name": "StorageSystems"
        *      }
        */
        public DbSet<StorageSystem> StorageSystems { get; set; }
        /// <summary>
        /// All of the transaction container numbers for the items in storage
        /// </summary>
        /**
        * field {
        *        "name": "StorageTcnItems"
        *      }
        */
        public DbSet<StorageTcnItem> StorageTcnItems { get; set; }
        /// <summary>
        /// A list of all the transactions for the object in storage
        /// </summary>
        /**
        * field {
        *        "name": "StorageTransactions"
        *      }
        */
        public DbSet<StorageTransaction> StorageTransactions { get; set; }

        /// <summary>
        /// A list of all the approvals in the database
        /// </summary>
        /**
        * field {
        *        "name": "Approvals"
        *      }
        */
        public DbSet<Approval> Approvals { get; set; }
        /// <summary>
        /// A list of the file attachments in the database for approvals
        /// </summary>
        /**
        * field {
        *        "name": "ApprovalDocs"
        *      }
        */
        public DbSet<ApprovalDoc> ApprovalDocs { get; set; }
        /// <summary>
        /// A list of the signatures in the database on an approval
        /// </summary>
        /**
        * field {
        *        "name": "ApprovalSignatures"
        *      }
        */
        public DbSet<ApprovalSignature> ApprovalSignatures { get; set; }
        /// <summary>
        /// A list of all the experiments in the database
        /// </summary>
        /**
        * field {
        *        "name": "Experiments"
        *      }
        */
        public DbSet<Experiment> Experiments { get; set; }
        /// <summary>
        /// A list of the project cross references for experiments
        /// </summary>
        /**
        * field {
        *        "name": "ExperimentProjects"
        *      }
        */
        public DbSet<Experiment_Project> ExperimentProjects { get; set; }
        /// <summary>
        /// A list of the requests in the database
        /// </summary>
        /**
        * field {
        *        "name": "Requests"
        *      }
        */
        public DbSet<Request> Requests { get; set; }
        /// <summary>
        /// A list of all the inbox items in the database used to validate requests
        /// </summary>
        /**
        * field {
        *        "name": "RequestInboxes"
        *      }
        */
        public DbSet<RequestInbox> RequestInboxes { get; set; }
        /// <summary>
        /// A list of all the methods in the database
        /// </summary>
        /**
        * field {
        *        "name": "Methods"
        *      }
        */
        public DbSet<Method> Methods { get; set; }
        /// <summary>
        /// A list of all the steps in the database
        /// </summary>
        /**
        * field {
        *        "name": "Steps"
        *      }
        */
        public DbSet<Step> Steps { get; set; }
        /// <summary>
        /// A list of all the sops in the database
        /// </summary>
        /**
        * field {
        *        "name": "SOPs"
        *      }
        */
        public DbSet<SOP> SOPs { get; set; }

        /// <summary>
        /// A list of all the step inputs in the database
        /// </summary>
        /**
        * field {
        *        "name": "StepInputs"
        *      }
        */
        public DbSet<StepInput> StepInputs { get; set; }

        /// <summary>
        /// A list of all the chains in the database
        /// </summary>
        /**
        * field {
        *        "name": "AbChains"
        *      }
        */
        public DbSet<AbChain> AbChains { get; set; }
        /// <summary>
        /// A list of all the BioSequences in the database
        /// </summary>
        /**
        * field {
        *        "name": "BioSequences"
        *      }
        */
        public DbSet<BioSequence> BioSequences { get; set; }
        /// <summary>
        /// A list of all the clones in the database
        /// </summary>
        /**
        * field {
        *        "name": "CellClones"
        *      }
        */
        public DbSet<CellClone> CellClones { get; set; }
        /// <summary>
        /// A list of the plasmids in the database
        /// </summary>
        /**
        * field {
        *        "name": "Plasmids"
        *      }
        */
        public DbSet<Plasmid> Plasmids { get; set; }

        /// <summary>
        /// A list of the projects that a plasmids belongs to in the database
        /// </summary>
        /**
        * field {
        *        "name": "PlasmidProjects"
        *      }
        */
        public DbSet<Plasmid_Project> PlasmidProjects { get; set; }

        /// <summary>
        /// A list of all the compounds in the database
        /// </summary>
        /**
        * field {
        *        "name": "Compounds"
        *      }
        */
        public DbSet<Compound> Compounds { get; set; }

        /// <summary>
        /// A list of all the resultsets in the database
        /// </summary>
        /**
        * field {
        *        "name": "ResultSets"
        *      }
        */
        public DbSet<ResultSet> ResultSets { get; set; }
        /// <summary>
        /// The list of the project cross reference for the result
        /// </summary>
        /**
        * field {
        *        "name": "ResultSetProjects"
        *      }
        */
        public DbSet<ResultSet_Project> ResultSetProjects { get; set; }
        /// <summary>
        /// A list of all the relationships between resultsets in the database
        /// </summary>
        /**
        * field {
        *        "name": "ResultSetParents"
        *      }
        */
        public DbSet<ResultSetParent> ResultSetParents { get; set; }
        /// <summary>
        /// A list of all the result animal values in the database
        /// </summary>
        /**
        * field {
        *        "name": "ResultAnimalValues"
        *      }
        */
        public DbSet<ResultAnimalValue> ResultAnimalValues { get; set; }
        /// <summary>
        /// The results of the chain analysis in the database
        /// </summary>
        /**
        * field {
        *        "name": "ResultAbSeqAnalyses"
        *      }
        */
        public DbSet<ResultAbSeqAnalysis> ResultAbSeqAnalyses { get; set; }

        /// <summary>
        /// the result curve fittings in the database
        /// </summary>
        /**
        * field {
        *        "name": "ResultCurveFits"
        *      }
        */
        public DbSet<ResultCurveFit> ResultCurveFits { get; set; }

        /// <summary>
        /// The result data series in the database
        /// </summary>
        /**
        * field {
        *        "name": "ResultDataSeries"
        *      }
        */
        public DbSet<ResultDataSeries> ResultDataSeries { get; set; }
        /// <summary>
        /// all the result images in the database
        /// </summary>
        /**
        * field {
        *        "name": "ResultImages"
        *      }
        */
        public DbSet<ResultImage> ResultImages { get; set; }

        /// <summary>
        /// a list of all the result values in the database
        /// </summary>
        /**
        * field {
        *        "name": "ResultValues"
        *      }
        */
        public DbSet<ResultValue> ResultValues { get; set; }

        /// <summary>
        /// A list of the Library Generation file expansion results in the database for result sets
        /// </summary>
        /**
        * field {
        *        "name": "ResultSqns"
        *      }
        */
        public DbSet<ResultSqn> ResultSqns { get; set; }
        /// <summary>
        /// A list of all the result intermediates in the database
        /// </summary>
        /**
        * field {
        *        "name": "ResultIntermediates"
        *      }
        */
        public DbSet<ResultIntermediate> ResultIntermediates { get; set; }

        /// <summary>
        /// The result ms Hits in the database
        /// </summary>
        /**
        * field {
        *        "name": "ResultMSHits"
        *      }
        */
        public DbSet<ResultMSHit> ResultMSHits { get; set; }
        /// <summary>
        /// The result ms quantities in the database
        /// </summary>
        /**
        * field {
        *        "name": "ResultMSQuantities"
        *      }
        */
        public DbSet<ResultMSQuantity> ResultMSQuantities { get; set; }
        /// <summary>
        /// the result facs populations in the database
        /// </summary>
        /**
        * field {
        *        "name": "ResultFACSPopulations"
        *      }
        */
        public DbSet<ResultFACSPopulation> ResultFACSPopulations { get; set; }

        /// <summary>
        /// The result facs gating sets in the database
        /// </summary>
        /**
        * field {
        *        "name": "ResultFACSGatingSets"
        *      }
        */
        public DbSet<ResultFACSGatingSet> ResultFACSGatingSets { get; set; }
        /// <summary>
        /// a list of all the result facs in the database
        /// </summary>
        /**
        * field {
        *        "name": "ResultFACSTubes"
        *      }
        */
        public DbSet<ResultFACSTube> ResultFACSTubes { get; set; }
        /// <summary>
        /// The result facs counts in the database
        /// </summary>
        /**
        * field {
        *        "name": "ResultFACSCounts"
        *      }
        */
        public DbSet<ResultFACSCount> ResultFACSCounts { get; set; }

        /// <summary>
        /// The Result Ferms in the database
        /// </summary>
        /**
        * field {
        *        "name": "ResultFermOnlines"
        *      }
        */
        public DbSet<ResultFermOnline> ResultFermOnlines { get; set; }

        /// <summary>
        /// A list of Val documents in the database
        /// </summary>
        /**
        * field {
        *        "name": "ValDocuments"
        *      }
        */
        public DbSet<ValDocument> ValDocuments { get; set; }

        /// <summary>
        /// A list of all the Val sections in the database
        /// </summary>
        /**
        * field {
        *        "name": "ValSections"
        *      }
        */
        public DbSet<ValSection> ValSections { get; set; }

        /// <summary>
        /// A list of all the val entries in the database
        /// </summary>
        /**
        * field {
        *        "name": "ValEntries"
        *      }
        */
        public DbSet<ValEntry> ValEntries { get; set; }
        /// <summary>
        /// A list of all the Entry References in the database
        /// </summary>
        /**
        * field {
        *        "name": "ValEntryRefs"
        *      }
        */
        public DbSet<ValEntryRef> ValEntryRefs { get; set; }

        /// <summary>
        /// Method returns the entity that corresponds to the EntityClass and the Id
        /// </summary>
        /// <param name="entityClass"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        /**
        * method {
        *        "name": "FetchEntity",
        *        "returns": "object"
        *        }
        */
        /**
        * args {
        *        "entityClass": "string",
        *        "id": "string"
        *      }
        */
        public object FetchEntity(string entityClass, string id)
        {
            // Resolves a type name and an identifier to one stored record, so callers can fetch a
            // record without knowing which table holds it. The type name is lower-cased with the
            // invariant culture before the switch, so "Experiment", "EXPERIMENT" and "experiment"
            // all take the same branch, and the case labels must be written entirely in lower case
            // or they can never match. A null entityClass throws a NullReferenceException here,
            // before any branch is tried. Each branch runs its own query through Single against
            // the matching set, which means exactly one row must carry the identifier: no match
            // throws InvalidOperationException, and so do two or more matches. No branch returns
            // null. The identifier comparison is done by the database query, so whether it is case
            // sensitive depends on the column collation rather than on this code. Only the types
            // listed here can be fetched; every other set exposed by this context reaches the
            // default branch.
            switch (entityClass.ToLowerInvariant())
            {
                // Labels are the entity class names in lower case. A new case should match the
                // EClass value the entity sets in its constructor, lower-cased, so that a record's
                // own class name can be passed back in to fetch it.
                case "approval":
                    return Approvals.Single(e => e.ID == id);

                case "batch":
                    return Batches.Single(e => e.ID == id);
                case "collection":
                    return Collections.Single(e => e.ID == id);
                case "compound":
                    return Compounds.Single(e => e.ID == id);

                case "customer":
                    return Customers.Single(e => e.ID == id);
                case "experiment":
                    return Experiments.Single(e => e.ID == id);

                case "file":
                    return Files.Single(e => e.ID == id);

                case "plate":
                    return Plates.Single(e => e.ID == id);                
                case "platelayer":
                    return PlateLayers.Single(e => e.ID == id);

                case "request":
                    return Requests.Single(e => e.ID == id);
                case "requestinbox":
                    return RequestInboxes.Single(e => e.ID == id);

                case "resultset":
                    return ResultSets.Single(e => e.ID == id);
                case "resultvalue":
                    return ResultValues.Single(e => e.ID == id);
                // This label is plural while the other labels are singular, so callers must pass
                // "resultintermediates" exactly, with the trailing s, to reach this set;
                // "resultintermediate" falls through to the default branch.
                case "resultintermediates":
                    return ResultIntermediates.Single(e => e.ID == id);

                case "sample":
                    return Samples.Single(e => e.ID == id);
                case "step":
                    return Steps.Single(e => e.ID == id);


                case "template":
                    return Templates.Single(e => e.ID == id);
                case "sop":
                    return SOPs.Single(e => e.ID == id);

                case "valdocument":
                    return ValDocuments.Single(e => e.ID == id);
                case "valsection":
                    return ValSections.Single(e => e.ID == id);
                case "valentry":
                    return ValEntries.Single(e => e.ID == id);

                // Any name without a case lands here, including names of sets this context exposes
                // but does not list above, such as "project" or "user". The message carries the
                // name as the caller passed it, before lower-casing.
                default:
                    throw new Exception("Missing in FetchEntity: " + entityClass);
            }
        }

    }
}
