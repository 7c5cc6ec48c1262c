/*
 * Builds the SQL pieces for row-level security on one query: a list of ACL SELECTs and a list of
 * predicates that tie an ACL row (alias acl) to an entity row (alias ent, or ref through a join).
 * Every ACL SELECT yields the same five columns: Scope, UserID, DepartmentID, ProjectID and
 * AccessType. All the work happens in the constructor. It adds the @RlsUser and @RlsDept
 * parameters and then calls Generate. Generate first builds the generic rules from the view's read
 * and write scopes and then applies custom rules keyed on the view's full name. Construction
 * throws UserMessageException when the view is closed to the user, so the getters only ever return
 * finished lists.
 */
using Oblatec.Core.DataAccess.Queries;
using Oblatec.Core.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatec.Core.DataAccess.Model;

namespace Oblatec.Core.DataAccess.SqlBuilders
{
    public class RlsBuilder
    {
        QueryDefinition _query;
        Datamodel _model;
        Datamodel.View _view;
        CurrentUser _currentUser;
        /// <summary>
        /// Stays null unless a custom rule needs a joined table, which happens for WFM_Step, result
        /// entities and WFM_Request; those conditions refer to the alias ref.
        /// </summary>
        string _refJoin;

        List<string> _acl = new List<string>();
        List<string> _conditions = new List<string>();

        /// <summary>
        /// These are matched against _view.Name, not FullName; admins get an extra Write ACL row on
        /// these views.
        /// </summary>
        List<string> _adminWritable = new List<string>(){"Project", "User", "Department", "Template"};

        public RlsBuilder(QueryDefinition query, List<object> parameters, Datamodel model, CurrentUser currentUser)
        {
            _query = query;
            _view = query.View;
            _model = model;
            _currentUser = currentUser;

            // Add special parameters
            parameters.Add("@RlsUser");
            parameters.Add(currentUser.ID);
            parameters.Add("@RlsDept");
            parameters.Add(currentUser.DepartmentID);

            Generate();
        }

        void Generate()
        {
            // Custom rules run after the generic ones because they may clear the generic
            // conditions or add ACL rows. The empty check comes last. For example, a non-admin who
            // is not a data manager, querying a non-table view whose read scope is only
            // "DataManager", gets no rows and is rejected.
            var (acl, conditions) = GenerateACLAndConditions(_view);
            _acl.AddRange(acl);
            _conditions.AddRange(conditions);
            AddCustomRules();
            // No scope of the view reaches this user.
            if (!_acl.Any())
                throw new UserMessageException(ErrorCode.NOT_AUTHORIZED, "View " + _view.Name + " is inaccessible: requires admin rights", "");
        }

        public List<string> GetACL()
        {
            return _acl;
        }

        public List<string> GetConditions()
        {
            return _conditions;
        }

        public string GetRefJoin()
        {
            return _refJoin;
        }

        (List<string>, List<string>) GenerateACLAndConditions(Datamodel.View view)
        {
            var table = view as Datamodel.Table;

            // "User, Department" becomes ["User","Department"]. An empty scope gives an empty
            // list, and views that are not tables never have a write scope.
            var readAccess = string.IsNullOrEmpty(view.ReadAccessScope) ? new List<string>() : view.ReadAccessScope.Split(',').Select(x => x.Trim()).ToList();
            var writeAccess = table == null || string.IsNullOrEmpty(table.WriteAccessScope) ? new List<string>() : table.WriteAccessScope.Split(',').Select(x => x.Trim()).ToList();

            var acl = new List<string>();
            var conditions = new List<string>();

            // deal with join on project id
            var projectJoin = "EXISTS(SELECT * FROM " + view.FullName + "_Project p WHERE p.EntityID = ent.ID AND p.ProjectID = acl.ProjectID)";
            if (table == null && view.Columns.Any(c => c.NameLC == "projectid") || table != null && table.ProjectAssocation.Equals("Single", StringComparison.InvariantCultureIgnoreCase))
            {
                projectJoin = "ent.ProjectID = acl.ProjectID";
            }

            // "None" blocks the view even for admins.
            if (readAccess.Contains("None"))
            {
                throw new UserMessageException(ErrorCode.NOT_AUTHORIZED, "View " + view.Name + " is inaccessible", "");
            }

            // An empty read scope admits only admins, except for ResultEntity tables, which take
            // their result set's access later in AddCustomRules.
            if (!readAccess.Any() && !_currentUser.IsAdmin)
            {
                if (!(table != null && table.TableCategory == "ResultEntity"))
                {
                    throw new UserMessageException(ErrorCode.NOT_AUTHORIZED, "View " + view.Name + " is inaccessible: requires admin rights", "");
                }
            }

            // Adds a 'None' row paired with a condition that has no entity test, so every row can
            // match through it.
            if (_query.IncludeRedacted)
            {
                acl.Add("SELECT 'None' AS Scope, NULL AS UserID, NULL AS DepartmentID, NULL AS ProjectID, 'None' AS AccessType");
                conditions.Add("acl.Scope = 'None'");
            }

            if (_currentUser.IsAdmin)
            {
                // Admins write only when the write scope lists Admin; otherwise their row is
                // read-only.
                var accessType = writeAccess.Contains("Admin") ? "Write" : "Read";
                acl.Add("SELECT 'Admin' AS Scope, NULL AS UserID, NULL AS DepartmentID, NULL AS ProjectID, '" + accessType + "' AS AccessType");
                conditions.Add("acl.Scope = 'Admin'");
            }

            AddDataManagerACLAndConditions(readAccess, writeAccess, acl, conditions, projectJoin);

            // Every table gets a User row, even without "User" in the read scope. A condition is
            // added only for AdditionalOwner columns, which are compared directly to @RlsUser, and
            // for a UserID column. With neither, the row matches nothing.
            if (readAccess.Contains("User") || table != null)
            {
                acl.Add("SELECT 'User' AS Scope, @RlsUser AS UserID, NULL AS DepartmentID, NULL AS ProjectID, 'Write' AS AccessType");
                foreach (var col in view.Columns.Where(c => c.AdditionalOwner))
                {
                    conditions.Add("acl.Scope = 'User' AND ent." + col.Name + " = @RlsUser");
                }
                if (view.Columns.ContainsName("UserID"))
                    conditions.Add("acl.Scope = 'User' AND ent.UserID = acl.UserID");
            }

            // A model-wide DataAccess of "R" or "W" opens the All scope on every view; "W" also
            // makes that scope writable.
            if (readAccess.Contains("All") || _model.DataAccess == "R" || _model.DataAccess == "W") // all or global read or global write
            {
                var accessType = writeAccess.Contains("All") || _model.DataAccess == "W" ? "Write" : "Read";
                acl.Add("SELECT 'All' AS Scope, NULL AS UserID, NULL AS DepartmentID, NULL AS ProjectID, '" + accessType + "' AS AccessType");
                conditions.Add("acl.Scope = 'All'");
            }

            // Adds two Department sources: the user's own department, and each department granted
            // to the user in RLS_DeptAccessMatrix. Unless Department is in the write scope, both
            // are forced to Read.
            if (readAccess.Contains("Department"))
            {
                var accessType = writeAccess.Contains("Department") ? "Write" : "Read";
                acl.Add("SELECT 'Department' AS Scope, NULL AS UserID, @RlsDept AS DepartmentID, NULL AS ProjectID, '" + accessType + "' AS AccessType");

                var workDeptAccessType = accessType == "Read" ? "'Read' AS AccessType" : "dac.AccessType"; // AccessType col is all R, so R in where overrides dac matrix column
                acl.Add("SELECT 'Department' AS Scope, NULL AS UserID, dac.DepartmentID, NULL AS ProjectID, " + workDeptAccessType + " FROM RLS_DeptAccessMatrix dac WHERE dac.UserID = @RlsUser");
                conditions.Add("acl.Scope = 'Department' AND ent.DepartmentID = acl.DepartmentID");
            }

            // Project grants come from the matrix both by user and by the user's department.
            // Without Project in the write scope, 'Read' replaces the matrix AccessType.
            if (readAccess.Contains("Project"))
            {
                var accessType = !writeAccess.Contains("Project") ? "'Read' AS AccessType" : "pac.AccessType"; // AccessType col is all W, so R in where overrides pac matrix column
                acl.Add("SELECT 'Project' AS Scope, NULL AS UserID, NULL AS DepartmentID, pac.ProjectID AS ProjectID, " + accessType + " FROM RLS_ProjectAccessMatrix pac WHERE pac.UserID = @RlsUser");
                acl.Add("SELECT 'Project' AS Scope, NULL AS UserID, NULL AS DepartmentID, pac.ProjectID AS ProjectID, " + accessType + " FROM RLS_ProjectAccessMatrix pac WHERE pac.DepartmentID = @RlsDept");
                conditions.Add("acl.Scope = 'Project' AND " + projectJoin);
            }

            return (acl, conditions);
        }

        /// <summary>
        /// Data managers get a global row, with no department or project, and rows from the role
        /// matrix. Which scopes are listed decides the conditions. A department or project
        /// condition compares the global row's NULL IDs, which never equal anything in SQL, so only
        /// matrix rows can satisfy it.
        /// </summary>
        void AddDataManagerACLAndConditions(List<string> readAccess, List<string> writeAccess, List<string> acl, List<string> conditions, string projectJoin)
        {
            if (_currentUser.IsDataManager)
            {
                acl.Add("SELECT 'DataManager' AS Scope, NULL AS UserID, NULL AS DepartmentID, NULL AS ProjectID, 'Write' AS AccessType");
                acl.Add("SELECT 'DataManager' AS Scope, NULL AS UserID, dac.DepartmentID, dac.ProjectID, 'Write' AS AccessType FROM RLS_RoleAccessMatrix dac WHERE dac.Role = '" + UserRole.DATA_MANAGER + "' AND dac.UserID = @RlsUser");
                if (readAccess.Contains("All") || readAccess.Contains("DataManager") || writeAccess.Contains("DataManager")) // all or global or table
                {
                    conditions.Add("acl.Scope = 'DataManager'");
                }
                if (readAccess.Contains("Department") || writeAccess.Contains("Department")) // dept or project
                {
                    conditions.Add("acl.Scope = 'DataManager' AND acl.DepartmentID = ent.DepartmentID");
                }
                if (readAccess.Contains("Project") || writeAccess.Contains("Project"))
                {
                    conditions.Add("acl.Scope = 'DataManager' AND " + projectJoin);
                }
            }
        }

        /// <summary>
        /// Chooses at most one branch by _view.FullName, then applies the admin-writable rule to
        /// every view.
        /// </summary>
        void AddCustomRules()
        {
            var table = _view as Datamodel.Table;

            // The template branch adds its own rows and conditions on top of the generic ones.
            // Each template condition first checks ent.AccessScope, so a template is visible only
            // through the scope it declares.
            if (_view.FullName == "Core_Template")
            {
                // User scope templates are always read-write
                _acl.Add("SELECT 'User' AS Scope, @RlsUser AS UserID, NULL AS DepartmentID, NULL AS ProjectID, 'Write' AS AccessType");
                _conditions.Add("acl.Scope = 'User' AND ent.UserID = acl.UserID");
                // All templates are read-only
                _acl.Add("SELECT 'All' AS Scope, NULL AS UserID, NULL AS DepartmentID, NULL AS ProjectID, 'Read' AS AccessType");
                _conditions.Add("ent.AccessScope = 'All' AND (acl.Scope = 'All' OR acl.Scope = '" + UserRole.DATA_MANAGER + "')");
                // Department templates must have the same department as the current user
                _acl.Add("SELECT 'Department' AS Scope, NULL AS UserID, @RlsDept AS DepartmentID, NULL AS ProjectID, 'Read' AS AccessType");
                _acl.Add("SELECT 'Department' AS Scope, NULL AS UserID, dac.DepartmentID, NULL AS ProjectID, 'Read' AS AccessType FROM RLS_DeptAccessMatrix dac WHERE dac.UserID = @RlsUser");
                _conditions.Add("ent.AccessScope = 'Department' AND (acl.Scope = 'Department' OR acl.Scope = 'DataManager') AND (ent.DepartmentID = acl.DepartmentID OR EXISTS(SELECT * FROM " + _view.FullName + "_Department td WHERE td.TemplateID = ent.ID AND td.DepartmentID = acl.DepartmentID))");
                // Project templates must have a project matching
                _acl.Add("SELECT 'Project' AS Scope, NULL AS UserID, NULL AS DepartmentID, pac.ProjectID AS ProjectID, 'Read' AS AccessType FROM RLS_ProjectAccessMatrix pac WHERE pac.UserID = @RlsUser");
                _conditions.Add("ent.AccessScope = 'Project' AND (acl.Scope = 'Project' OR acl.Scope = 'DataManager') AND EXISTS(SELECT * FROM " + _view.FullName + "_Project p WHERE p.EntityID = ent.ID AND p.ProjectID = acl.ProjectID)");
            }
            else if (_view.FullName == "MD_Project" && !_currentUser.IsAdmin)
            {
                // projects are not viewable by any users other than admins and data manager accounts
                _conditions.Clear();
                _conditions.Add("acl.Scope = 'All'");
                _conditions.Add("acl.Scope = 'DataManager' AND ent.ID = acl.ProjectID");
            }
            else if (_view.FullName == "MD_Department" && !_currentUser.IsAdmin)
            {
                // deparments are not viewable by any users other than admins and data manager accounts
                _conditions.Clear();
                _conditions.Add("acl.Scope = 'All'");
                _conditions.Add("acl.Scope = 'DataManager' AND ent.ID = acl.DepartmentID");
            }
            else if (_view.FullName == "WFM_Step")
            {
                // use experiment availability
                var (acl, conditions) = GenerateACLAndConditions(_model.FindTable("Experiment"));
                _acl.AddRange(acl);
                _conditions.AddRange(conditions.Select(j => j.Replace("ent.", "ref.")).ToList()); // experiment is referenced in join
                // LEFT JOIN keeps steps without an experiment; for those rows every ref column is
                // NULL, so only the step's own conditions can match.
                _refJoin = "LEFT JOIN WFM_Experiment ref ON ref.ID = ent.ExperimentID";
            }
            else if (_view.FullName == "Core_Note" || _view.FullName == "Core_File")
            {
                // notes and files are always the same availability as the containing entity
            }
            else
            {
                // Unlike the step branch, this one clears the entity's own conditions, so access
                // rests entirely on the result set. The inner JOIN drops result rows that have no
                // matching result set.
                if (table != null && table.TableCategory == "ResultEntity")
                {
                    // use result set availability
                    var (acl, conditions) = GenerateACLAndConditions(_model.FindTable("ResultSet"));
                    _acl.AddRange(acl);
                    _conditions.Clear();
                    _conditions.AddRange(conditions.Select(j => j.Replace("ent.", "ref.")).ToList()); // result set is referenced in join
                    _refJoin = "JOIN Assay_ResultSet ref ON ref.ID = ent.ResultSetID";
                }
                else if (_view.FullName == "WFM_Request")
                {
                    // pass requests in the work department
                    _conditions.Add("acl.Scope = 'Department' AND ref.DepartmentID = @RlsDept");
                    _refJoin = "LEFT JOIN MD_User ref ON ref.ID = ent.RecipientID";
                }
            }

            // admins can write some tables
            if (_currentUser.IsAdmin && _adminWritable.Contains(_view.Name))
            {
                _acl.Add("SELECT 'Admin' AS Scope, NULL AS UserID, NULL AS DepartmentID, NULL AS ProjectID, 'Write' AS AccessType");
                _conditions.Add("acl.Scope = 'Admin'");
            }
        }
    }
}
