/*
 * Maps database tables to entity classes for document sections and entries, references between
 * entries, and links from many record types to projects. Every class is plain data: the attributes
 * fix each table name, every string column's width, and which columns are required. ValSection and
 * ValEntry set EClass in their constructors, while the other classes derive from AssociatedRecord
 * and add only a pair of required IDs. The *_Project tables follow the name pattern "<table full
 * name>_Project" with EntityID and ProjectID columns, which is exactly the table and columns that
 * RlsBuilder's default project join queries.
 */
using System;
using System.Data.SqlClient;
using Oblatec.Core.DataAccess.Entities;
using Oblatec.Core.Infrastructure;
using Oblatec.Core.DataAccess.Queries;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Oblatec.Core.DataAccess
{
    /// <summary>
    /// A section records its document and a parent section ID, so sections can nest under one
    /// another within a document.
    /// </summary>
    [Table("SciQu_ValSection")]
    public class ValSection : PrimaryEntity
    {
        /// <summary>
        /// The constructor stamps EClass with a string literal, so renaming the class leaves the
        /// stored value unchanged.
        /// </summary>
        public ValSection()
        {
            EClass = "ValSection";
        }

        /// <summary>
        /// StringLength and the VARCHAR(30) column type must stay equal; if only one changes,
        /// validation and the database disagree on the allowed length.
        /// </summary>
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string DocumentID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string ParentSectionID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string ProjectID { get; set; }
    }

    [Table("SciQu_ValEntry")]
    public class ValEntry : PrimaryEntity
    {
        public ValEntry()
        {
            EClass = "ValEntry";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string DocumentID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string SectionID { get; set; }

        /// <summary>
        /// Both the validation and the column type limit this value to three characters.
        /// </summary>
        [StringLength(3)]
        [Column(TypeName = "VARCHAR(3)")]
        public string RequirementClass { get; set; }

        /// <summary>
        /// Content has no length or column-type attribute, so its column type is left to the
        /// mapping's default for strings.
        /// </summary>
        public string Content { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string ProjectID { get; set; }
    }

    /// <summary>
    /// Links one record (ChildID) to another (ParentID) under a Type label; all three values are
    /// required and each is at most 30 characters.
    /// </summary>
    [Table("SciQu_ValEntryRef")]
    public class ValEntryRef : AssociatedRecord
    {
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string ChildID { get; set; }
    
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string ParentID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string Type { get; set; }
    }

    /// <summary>
    /// RlsBuilder's custom rule for Core_Template reads this table through "Core_Template_Project"
    /// with p.EntityID and p.ProjectID, so the table name and both column names must stay as they
    /// are.
    /// </summary>
    [Table("Core_Template_Project")]
    public class Template_Project : AssociatedRecord
    {
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string ProjectID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string EntityID { get; set; }

    }

    /// <summary>
    /// This class and each one below it share one shape: ProjectID and EntityID are required
    /// VARCHAR(30) columns, one row per entity and project pair, named so the RLS project join can
    /// build the table name from a table's full name.
    /// </summary>
    [Table("PnS_Batch_Project")]
    public class Batch_Project : AssociatedRecord
    {
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string ProjectID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string EntityID { get; set; }

    }

    [Table("PnS_Donor_Project")]
    public class Donor_Project : AssociatedRecord
    {
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string ProjectID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string EntityID { get; set; }

    }

    [Table("PnS_Fermentation_Project")]
    public class Fermentation_Project : AssociatedRecord
    {
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string ProjectID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string EntityID { get; set; }

    }

    /// <summary>
    /// Steps take their access from the experiment they belong to, so for WFM_Step the project join
    /// can reach this table through the experiment.
    /// </summary>
    [Table("WFM_Experiment_Project")]
    public class Experiment_Project : AssociatedRecord
    {
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string ProjectID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string EntityID { get; set; }

    }

    [Table("Bio_AbChain_Project")]
    public class AbChain_Project : AssociatedRecord
    {
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string ProjectID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string EntityID { get; set; }

    }

    [Table("Bio_BioSequence_Project")]
    public class BioSequence_Project : AssociatedRecord
    {
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string ProjectID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string EntityID { get; set; }

    }

    [Table("Bio_CellClone_Project")]
    public class CellClone_Project : AssociatedRecord
    {
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string ProjectID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string EntityID { get; set; }

    }

    [Table("Bio_Compound_Project")]
    public class Compound_Project : AssociatedRecord
    {
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string ProjectID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string EntityID { get; set; }

    }

    [Table("Bio_Plasmid_Project")]
    public class Plasmid_Project : AssociatedRecord
    {
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string ProjectID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string EntityID { get; set; }

    }

    [Table("Bio_Primer_Project")]
    public class Primer_Project : AssociatedRecord
    {
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string ProjectID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string EntityID { get; set; }

    }

    [Table("Bio_SequenceAnnotation_Project")]
    public class SequenceAnnotation_Project : AssociatedRecord
    {
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string ProjectID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string EntityID { get; set; }

    }

    /// <summary>
    /// Result entities take the access of their result set, so their project check can end up
    /// querying this table when result sets are not single-project.
    /// </summary>
    [Table("Assay_ResultSet_Project")]
    public class ResultSet_Project : AssociatedRecord
    {
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string ProjectID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string EntityID { get; set; }

    }

}
