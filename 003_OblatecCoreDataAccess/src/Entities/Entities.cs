using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatec.Core.Infrastructure;

namespace Oblatec.Core.DataAccess.Entities
{
	/// <summary>
	/// An entity with audit columns that are automatically filled in by the system, unless edited by an admin
	/// </summary>
	public class AuditedRow : IDataRow
	{
		[Required]
		public int Version { get; set; }
		[Required]
		public DateTime CreatedDate { get; set; }
		[Required]
		public DateTime CreatedUtc { get; set; }
		[Required]
		public string CreatedBy { get; set; }
		[Required]
		public DateTime ModifiedDate { get; set; }
		[Required]
		public DateTime ModifiedUtc { get; set; }
		[Required]
		public string ModifiedBy { get; set; }

		/// <summary>
		/// Sets the created and modified audit fields from one Now reading, so a new row starts
		/// with matching created and modified values.
		/// </summary>
		public virtual void CreatedAudit(CurrentUser currentUser)
		{
			//Set dates
			CreatedDate = Now.Date;
			CreatedUtc = Now.Utc;
			CreatedBy = currentUser.ID;

			//Set modified audit props
			ModifiedDate = CreatedDate;
			ModifiedUtc = CreatedUtc;
			ModifiedBy = CreatedBy;
		}

		/// <summary>
		/// Only the modified fields change; Version and the created fields stay as they were.
		/// </summary>
		public void ModifiedAudit(CurrentUser currentUser)
		{
			//Set dates
			ModifiedDate = Now.Date;
			ModifiedUtc = Now.Utc;
			ModifiedBy = currentUser.ID;
		}
	}

	public class BasicEntity : IBasicEntity, IDataRow
	{
		[NotMapped]
		public string AccessType { get; set; }
		[NotMapped]
		public string EClass { get; set; }
		public int SortIndex { get; set; }
		[Required]
		public string ID { get; set; }
		[Required]
		public string UserID { get; set; }
		[Required]
		public DateTime CreatedDate { get; set; }
		[Required]
		public DateTime CreatedUtc { get; set; }
		[Required]
		public string CreatedBy { get; set; }

		/// <summary>
		/// A UserID already set is kept; only a blank or whitespace one is replaced by the current
		/// user's ID.
		/// </summary>
		public virtual void CreatedAudit(CurrentUser currentUser)
		{
			if (string.IsNullOrWhiteSpace(UserID))
				UserID = currentUser.ID;

			//Set dates
			CreatedDate = Now.Date;
			CreatedUtc = Now.Utc;
			CreatedBy = currentUser.ID;
		}

		/// <summary>
		/// Has no body, so a BasicEntity keeps no modified audit.
		/// </summary>
		public virtual void ModifiedAudit(CurrentUser currentUser)
		{
		}
	}

	public class Entity : AuditedRow, IBasicEntity
	{
		[NotMapped]
		public string AccessType { get; set; }

		[NotMapped]
		public string EClass { get; set; }

		[Key]
		[Required]
		public string ID { get; set; }

		[Required]
		public int SortIndex { get; set; }

		[Required]
		public string Type { get; set; }

		[Required]
		public string Status { get; set; }

		[Required]
		public string DepartmentID { get; set; }

		[Required]
		public string Name { get; set; }

		/// <summary>
		/// The attributes mapped into JSON, but not serialized - that is the JSON property (below).
		/// This is how the value is mapped from JSON
		/// </summary>
		[JsonIgnore]
		[Column(TypeName = "NVARCHAR(MAX)")]
		public string Attributes {
			get; set;
		}

		/// <summary>
		/// This property is serialized (not ignored), but Newtonsoft does not serialize strings as JSON,
		/// but adds slashes. If you make it from a string to a JToken you are all good, since you can indicate
		/// to Newtonsoft that it is already a valid JToken, then it will only place the value directly where it needs to be.
		///
		/// Using a NotMapped property does nothing for EF, it will ignore that property in the dataaccess, which is what we want.
		/// </summary>
		[NotMapped]
		[JsonProperty("attributes")]
		public JRaw AttributesJson {
			get
			{
				// A null column becomes the JSON literal null; any other text is written as raw
				// JSON, so the stored string must already be valid JSON.
				return Attributes == null ? new JRaw("null") : new JRaw(Attributes);
			}
			set
			{
				// Stores the token's text, so a value read back through the getter comes back as
				// the same JSON.
				Attributes = value.ToString();
			}
		}

		/// <summary>
		/// The tags mapped into JSON, but not serialized - that is the JSON property (below)
		/// This is how the value is mapped from JSON
		/// </summary>
		[JsonIgnore]
		[Column(TypeName = "NVARCHAR(MAX)")]
		public string Tags
		{
			get; set;
		}

		/// <summary>
		/// This property is serialized (not ignored), but Newtonsoft does not serialize strings as JSON,
		/// but adds slashes. If you make it from a string to a JToken you are all good, since you can indicate
		/// to Newtonsoft that it is already a valid JToken, then it will only place the value directly where it needs to be.
		///
		/// Using a NotMapped property does nothing for EF, it will ignore that property in the dataaccess, which is what we want.
		/// </summary>
		[NotMapped]
		[JsonProperty("tags")]
		public JRaw TagsJson
		{
			get
			{
				// A null column becomes the JSON literal null; any other text is written as raw
				// JSON, so the stored string must already be valid JSON.
				return Tags == null ? new JRaw("null") : new JRaw(Tags);
			}
			set
			{
				Tags = value.ToString();
			}
		}

		/// <summary>
		/// Fills blank Name, Status, Type and DepartmentID with defaults before the base sets the
		/// audit fields; Name falls back to ID, so ID should be set first.
		/// </summary>
		public override void CreatedAudit(CurrentUser currentUser)
		{
			if(string.IsNullOrWhiteSpace(Name))
				Name = ID;
			if(string.IsNullOrWhiteSpace(Status))
				Status = "Initial";
			if (string.IsNullOrWhiteSpace(Type))
				Type = "Other";
			if (string.IsNullOrWhiteSpace(DepartmentID))
				DepartmentID = currentUser.DepartmentID;

			base.CreatedAudit(currentUser);
		}
	}

	public class PrimaryEntity : Entity
	{
		/// <summary>
		/// This UserID hides BasicEntity's, and blank values take the current user's ID before the
		/// Entity defaults run.
		/// </summary>
		public override void CreatedAudit(CurrentUser currentUser)
		{
			if (string.IsNullOrWhiteSpace(UserID))
				UserID = currentUser.ID;
			base.CreatedAudit(currentUser);
		}

		#region Used only by PrimaryEntity and not ResultEntity
		//	ExternalURI is of the form HL7:/Subject-Base/Subject-ID
		//	that identifies the root subject object for which the file pertains.

		public string ExternalURI { get; set; }
		public string ExternalID { get; set; }
		public string ExternalSystem { get; set; }
		public string Description { get; set; }
		/// <summary>
		/// The user that this subject ultimately belongs to
		/// </summary>
		public string UserID { get; set; }

		#endregion
	}

	public class ResultEntity : Entity
	{
		/// <summary>
		/// The reference to ResultSet entity, which is the "package" that a set of ResultEntityies belong to (can't be given a real ID due to size limitations)
		/// </summary>
		[Required]
		public string ResultSetID { get; set; }
	}

	public class AssociatedRecord : AuditedRow
	{
		[Required]
		public int SortIndex { get; set; }

		[Key]
		[Required]
		public long ID { get; set; }
	}
}
