/*
 * Maps a sample to the PnS_Sample table, with string IDs linking it to a request, a parent, a
 * plate, a location, a donor, an animal, a compound and other records. TransferInheritedProperties
 * holds the only logic: given a child and its parent, it fills the child's blank descriptive
 * fields from the parent and merges the parent's JSON attributes into the child's. Values the
 * child already has are mostly kept, with IsControl the exception. The child is changed in place
 * and the parent is left as it was.
 */
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess.Entities;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("PnS_Sample")]
    public class Sample : PrimaryEntity, IBarcodedEntity
    {
        /// <summary>
        /// Not stored and not initialized, so it stays null until a list is assigned.
        /// </summary>
        [NotMapped]
        public List<EntityParent> Children { get; set; }

        /// <summary>
        /// Barcode, OriginID, ParentID, Lineage, the plate and location fields, StockUnit, Format
        /// and the CellClone, Primer and Fermentation IDs are not touched here.
        /// </summary>
        public static void TransferInheritedProperties(Sample child, Sample parent)
        {
            // Blank means null, empty or whitespace, e.g. a child AnimalID of " " is replaced by
            // the parent's, while a non-blank one is kept.
            child.AnimalID = string.IsNullOrWhiteSpace(child.AnimalID) ? parent.AnimalID : child.AnimalID;
            child.BatchID = string.IsNullOrWhiteSpace(child.BatchID) ? parent.BatchID : child.BatchID;
            child.CompoundID = string.IsNullOrWhiteSpace(child.CompoundID) ? parent.CompoundID : child.CompoundID;
            child.PlasmidID = string.IsNullOrWhiteSpace(child.PlasmidID) ? parent.PlasmidID : child.PlasmidID;
            // Unlike the other fields, IsControl is copied unconditionally, so the child always
            // ends up with the parent's control flag, even if it was already set.
            child.IsControl = parent.IsControl;
            child.ControlType = string.IsNullOrWhiteSpace(child.ControlType) ? parent.ControlType : child.ControlType;
            child.Description = string.IsNullOrWhiteSpace(child.Description) ? parent.Description : child.Description;
            child.Content = string.IsNullOrWhiteSpace(child.Content) ? parent.Content : child.Content;
            child.DonorID = string.IsNullOrWhiteSpace(child.DonorID) ? parent.DonorID : child.DonorID;
            child.Tags = string.IsNullOrWhiteSpace(child.Tags) ? parent.Tags : child.Tags;
            child.RequestID = string.IsNullOrWhiteSpace(child.RequestID) ? parent.RequestID : child.RequestID;
            // The name is inherited only when the parent's Name differs from its ID, so a parent
            // whose name is just its ID does not pass that ID on as the child's name.
            if (string.IsNullOrWhiteSpace(child.Name) && parent.Name != parent.ID)
            {
                child.Name = parent.Name;
            }
            // A blank child takes the parent's Attributes string unchanged, even when that string
            // is itself blank.
            if (string.IsNullOrWhiteSpace(child.Attributes))
            {
                child.Attributes = parent.Attributes;
            }
            else
            {
                // Both strings must parse as JSON objects or JObject.Parse throws. Parent keys
                // missing from the child are added and child keys win, e.g. child {"a":1} with
                // parent {"a":2,"b":3} gives {"a":1,"b":3}.
                if (!string.IsNullOrWhiteSpace(parent.Attributes))
                {
                    JObject childAttributes = JObject.Parse(child.Attributes);
                    var parentAttributes = JObject.Parse(parent.Attributes);
                    foreach (var att in parentAttributes)
                    {
                        if (childAttributes[att.Key] == null)
                        {
                            childAttributes[att.Key] = att.Value;
                        }
                    }
                    // ToString writes the merged object back indented, so the stored text can
                    // differ in layout from the child's original even when no key was added.
                    child.Attributes = childAttributes.ToString();
                }
            }
        }

        public Sample()
        {
            EClass = "Sample";
        }

        [StringLength(50)]
        [Column(TypeName = "NVARCHAR(50)")]
        public string Barcode { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string OriginID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string RequestID { get; set; }
        
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string ParentID { get; set; }
        
        [StringLength(100)]
        [Column(TypeName = "VARCHAR(100)")]
        public string Lineage { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string PlateID { get; set; }

        /// <summary>
        /// PosRow and PosCol are plain ints, so an unset position reads as 0 rather than null.
        /// </summary>
        [Required]
        public int PosRow { get; set; }

        [Required]
        public int PosCol { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string LocationID { get; set; }

        [StringLength(100)]
        [Column(TypeName = "VARCHAR(100)")]
        public string Position { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string StockUnit { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string Format { get; set; }

        [Required]
        public bool IsControl { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string ControlType { get; set; }

        [StringLength(100)]
        [Column(TypeName = "NVARCHAR(100)")]
        public string Content { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string DonorID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string AnimalID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string CompoundID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string BatchID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string PlasmidID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string CellCloneID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string PrimerID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string FermentationID { get; set; }
    }
}
