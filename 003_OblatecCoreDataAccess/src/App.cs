/*
 * Maps an installable applet and its resource files to database tables. App keeps the manifest as
 * raw JSON text in one column and exposes it two ways: parsed into a JObject for code, and as
 * embedded raw JSON when serialized. Members marked NotMapped, such as Name, Type, MD5 and
 * Resources, are not stored with the row and live only in memory or in JSON. AppResource rows tie
 * an app's AppID to a route and a FileContentID, with File as an unstored slot for that content.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess.Entities;
using Oblatec.Core.Infrastructure;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    /// <summary>
    /// String values for App.Type; "installed" is the default every new App starts with.
    /// </summary>
    public class AppType
    {
        public const string Installed = "installed";
        public const string Demo = "demo";
        public const string Module = "module";
        public const string Core = "core";
        public const string SDK = "sdk";
    }

    /// <summary>
    /// App represents an HTML5 applet and also
    /// manages the registration of its resources.
    /// </summary>
    [Table("Core_App")]
    public class App : BasicEntity
    {
        public App()
        {
            EClass = "App";
        }

        // Derived from the Namespace + AppId.
        [NotMapped]
        public string FQName { get { return Publisher?.Replace(".", "_") + "_" + AppId; } }

        /// <summary>
        /// Convenience method for quickly accessing manifest as JObject.
        /// </summary>
        [NotMapped]
        public JObject ManifestJObject
        {
            // Parses Manifest on every read, so each call returns a new JObject and edits to it
            // are not written back; text that is not valid JSON makes Parse throw.
            get
            {
                if (Manifest == null)
                {
                    return null;
                }
                return JObject.Parse(Manifest);
            }
        }

        /// <summary>
        /// Used on export to compare to current version
        /// and thus determine if an import is needed.
        /// </summary>
        [NotMapped]
        public string MD5 { get; set; }

        
        [NotMapped]
        public string Name { get; set; }


        /// <summary>
        /// Namespace has no field of its own and reads and writes Publisher. FQName uses that value
        /// with dots turned into underscores, e.g. Publisher "my.pub" and AppId "Viewer" give
        /// "my_pub_Viewer".
        /// </summary>
        [NotMapped]
        public string Namespace {
            get
            {
                return Publisher;
            }
            set
            {
                Publisher = value;
            }
        }

        /// <summary>
        /// Used to distinguish a full app from an SDK App
        /// that manages localization resources only and does
        /// not provide an applet.
        /// </summary>
        [NotMapped]
        public string Type { get; set; } = AppType.Installed;

        /// <summary>
        /// Starts as an empty list rather than null, so callers can add resources without checking.
        /// </summary>
        [NotMapped]
        public List<AppResource> Resources { get; set; } = new List<AppResource>();

        [Required]
        public string AppId { get; set; }

        [Required]
        public string Publisher { get; set; }

        [Column(TypeName = "NVARCHAR(MAX)")]
        [JsonIgnore]
        public string Manifest { get; set; }

        [NotMapped]
        [JsonProperty("manifest")]
        public JRaw ManifestJson
        {
            // A missing manifest is written as the JSON literal null, so the "manifest" property
            // appears as null instead of disappearing or becoming an empty string.
            get
            {
                if (Manifest != null)
                {
                    return new JRaw(Manifest);
                }
                return new JRaw("null");
            }
            // Stores the JSON text held by the JRaw as the Manifest column value, which is what
            // ManifestJObject later parses.
            set
            {
                Manifest = value.ToString();
            }
        }

        [Required]
        public string AppJs { get; set; }

        [Required]
        public bool IsEnabled { get; set; }

        [Required]
        public int Version { get; set; }

        [Required]
        public System.DateTime ModifiedDate { get; set; }

        [Required]
        public System.DateTime ModifiedUtc { get; set; }

        [Required]
        public string ModifiedBy { get; set; }

        /// <summary>
        /// Stamps creation from Now and the current user's ID, then copies the same values into the
        /// Modified fields so a new app starts with matching created and modified stamps.
        /// </summary>
        public override void CreatedAudit(CurrentUser currentUser)
        {
            CreatedDate = Now.Date;
            CreatedUtc = Now.Utc;
            CreatedBy = currentUser.ID;
            ModifiedDate = CreatedDate;
            ModifiedUtc = CreatedUtc;
            ModifiedBy = currentUser.ID;
        }
    }

    [Table("Core_AppResource")]
    public class AppResource : AssociatedRecord
    {
        /// <summary>
        /// The last segment of the route.
        /// </summary>
        [NotMapped]
        public string FileName
        {
            // Takes the text after the last '/', e.g. "js/app/main.js" gives "main.js"; a route
            // with no slash comes back whole and one ending in '/' gives an empty string.
            get
            {
                string[] parts = Route.Split('/');
                return parts[parts.Length - 1];
            }
        }

        [NotMapped]
        public FileContent File { get; set; }
        
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string AppID { get; set; }
        
        [StringLength(255)]
        [Column(TypeName = "VARCHAR(255)")]
        [Required]
        public string Route { get; set; }
        
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string FileContentID { get; set; }
    }
}
