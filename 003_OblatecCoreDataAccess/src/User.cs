/*
 * Maps a user account to the MD_User table and turns flat access-matrix rows into grouped scopes.
 * The three matrix lists are filled from outside, and RefreshProperties then derives Departments,
 * Projects and RolesMatrix from them. Those three have private setters, so only that method
 * replaces them, and they stay stale until it runs again. Members such as NewPassword and
 * SendConfirmationEmail are neither mapped to columns nor serialized, so they exist only in
 * memory.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Oblatec.Core.DataAccess.Entities;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Oblatec.Core.DataAccess
{
    [Table("MD_User")]
    public class User : PrimaryEntity
    {
        public static readonly string TYPE_CUSTOMER = "Customer";
        public static readonly string TYPE_ACTIVE_DIRECTORY = "ActiveDirectory";
        public static readonly string BOOTSTRAP_USER_ID = "ADMIN";

        // Internal
        [NotMapped]
        [JsonIgnore]
        public bool? SendConfirmationEmail { get; set; }

        [NotMapped]
        [JsonIgnore]
        public string NewPassword { get; set; }

        [NotMapped]
        public UserPreferences Preferences { get; set; }

        /// <summary>
        /// Each row carries a Role and an optional ProjectID or DepartmentID; RefreshProperties
        /// groups these rows by role.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public List<RoleAccessMatrix> RoleAccessMatrix { get; set; } = new List<RoleAccessMatrix>();

        /// <summary>
        /// Starts as an empty list and is rebuilt by RefreshProperties; unlike the matrices, it is
        /// included when the user is serialized.
        /// </summary>
        [NotMapped]
        public List<RoleScope> RolesMatrix { get; private set; } = new List<RoleScope>();

        [NotMapped]
        [JsonIgnore]
        public List<DeptAccessMatrix> DeptAccessMatrix { get; set; } = new List<DeptAccessMatrix>();

        [NotMapped]
        [JsonIgnore]
        public List<ProjectAccessMatrix> ProjectAccessMatrix { get; set; } = new List<ProjectAccessMatrix>();

        /// <summary>
        /// Needed temporarily for compatibility.
        /// </summary>
        [NotMapped]
        public List<DepartmentScope> Departments { get; private set; }

        /// <summary>
        /// Needed temporarily for compatibility.
        /// </summary>
        [NotMapped]
        public List<ProjectScope> Projects { get; private set; } = new List<ProjectScope>();

        /// <summary>
        /// Rebuilds the department, project and role scopes from the access matrices.
        /// </summary>
        public void RefreshProperties()
        {
            // Departments
            var departments = DeptAccessMatrix.Select(d =>
                new DepartmentScope { DepartmentID = d.DepartmentID, AccessType = d.AccessType }
            ).ToList();
            // The user's own DepartmentID is always appended last with Write access, even if it is
            // null or already listed, so the list has one more entry than DeptAccessMatrix.
            // Departments stays null until the first call.
            departments.Add(new DepartmentScope { DepartmentID = DepartmentID, AccessType = "Write" });
            Departments = departments;
            
            // Projects
            Projects = ProjectAccessMatrix.Select(p =>
                new ProjectScope { ProjectID = p.ProjectID, AccessType = p.AccessType }
            ).ToList();
            
            // Roles
            var roles = RoleAccessMatrix.GroupBy(r => r.Role).Select(g => g.First());
            // GroupBy keeps one row per distinct Role, in order of first appearance, and each
            // RoleScope then gathers every non-empty ProjectID and DepartmentID listed for that
            // role, duplicates included. Example: rows (Analyst, P1, -), (Analyst, -, D1),
            // (Viewer, P2, -) give Analyst with [P1] and [D1], and Viewer with [P2] and [].
            RolesMatrix = roles.Select(r =>
                new RoleScope
                {
                    Role = r.Role,
                    ProjectIDs = RoleAccessMatrix.Where(p => p.Role == r.Role && !string.IsNullOrEmpty(p.ProjectID)).Select(p => p.ProjectID).ToList(),
                    DepartmentIDs = RoleAccessMatrix.Where(p => p.Role == r.Role && !string.IsNullOrEmpty(p.DepartmentID)).Select(p => p.DepartmentID).ToList()
                }
            ).ToList();
        }

        public User()
        {
            EClass = "User";
        }

        // Public
        public string Email { get; set; }

        [StringLength(50)]
        [Column(TypeName = "VARCHAR(50)")]
        public string Phone { get; set; }

        [Required]
        public bool IsActive { get; set; }

        [Required]
        public bool IsAdmin { get; set; }

        [StringLength(50)]
        [Column(TypeName = "NVARCHAR(50)")]
        public string Barcode { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string CustomerID { get; set; }

        /// <summary>
        /// A comma-separated list of strings to use for identification purposes, generally
        /// for login checks.
        /// </summary>
        public string Alias { get; set; }

        public string Roles { get; set; }

        /// <summary>
        /// Expanded concept of an access matrix to inherit from departments,
        /// but be overriden by projects.
        /// </summary>
        public class RoleScope
        {
            public string Role { get; set; }
            public List<string> ProjectIDs { get; set; }
            public List<string> DepartmentIDs { get; set; }
        }

        // Obsolete
        public class DepartmentScope
        {
            public string DepartmentID { get; set; }
            public string AccessType { get; set; }
        }

        // Obsolete
        public class ProjectScope
        {
            public string ProjectID { get; set; }
            public string AccessType { get; set; }
        }
    }
}
