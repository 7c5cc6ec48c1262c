/*
 * Holds an in-memory description of a database schema (tables, views and their columns) and
 * derives per-database type names, form editor hints and standard shared columns from it. Setting
 * a Column's Type normalises the SQL type, splits off any size, then fills the CLR, SQLite, SQL
 * Server, Oracle and Edm names through SetTypes and SetEdmType. Table.CreateSharedColumns appends
 * standard columns chosen by IsRaw, IsUpdateable and TableCategory, so those must be set before it
 * runs. The Datamodel itself offers case-insensitive lookups that throw UserMessageException on a
 * miss, and builds filtered admin and non-admin copies from access-scope strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Oblatec.Core.Infrastructure;

namespace Oblatec.Core.DataAccess.Model
{
    public class Datamodel
    {
        public List<Table> Tables { get; set; } = new List<Table>();
        public List<View> Views { get; set; } = new List<View>();
        [JsonIgnore]
        public string DataAccess { get; set; } = "DP";
        [JsonIgnore]
        public List<Sequence> Sequences { get; set; } = new List<Sequence>();

        /// <summary>
        /// GetNonAdminDatamodel tests these with string.Contains, so a scope such as
        /// "Department,Project" matches two entries.
        /// </summary>
        private static List<string> _allowedAccessScopes = new List<string>() {"All", "Department", "Project", "Custom"};

		public const int
			N_SHARED_COLS_PRIMARY = 16, 
			N_SHARED_COLS_PLAIN = 2;

		/// <summary>
		/// Values compared ordinally and case-sensitively with Table.TableCategory by IsEntity and
		/// CreateSharedColumns.
		/// </summary>
		public const string
			PRIMARY_ENTITY = "PrimaryEntity",
			RESULT_ENTITY = "ResultEntity",
			RAW = "Raw",
			BASIC_ENTITY = "BasicEntity",
			ASSOCIATED = "Associated",
			PROJECT_MULTI = "Multi",
			PROJECT_SINGLE = "Single";

		/// <summary>
		/// UI hints read live from the owning column, so a later change to the column's Type or
		/// Size changes Editor and IsRequired too.
		/// </summary>
		public class Form
		{
			private Column _column;

			public Form(Column column)
			{
				_column = column;
			}

			/// <summary>
			/// The first matching rule wins. An HTML column gets "rte" even though its ClrType is
			/// string. Only a string column with neither a foreign key nor a Size gets "textarea".
			/// NVARCHAR(MAX) and JSON columns carry Size "MAX" and so fall through to "text".
			/// Decimal and DateTime columns also end at "text".
			/// </summary>
			public string Editor
			{
				get
				{
					if (_column.Type.Equals("HTML", StringComparison.InvariantCultureIgnoreCase))
					{
						return "rte";
					}
					else if (_column.ClrType.Equals("string", StringComparison.InvariantCultureIgnoreCase) && string.IsNullOrEmpty(_column.ForeignKeyTo) && string.IsNullOrEmpty(_column.Size))
					{
						return "textarea";
					}
					else if (_column.ClrType.Equals("string", StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrEmpty(_column.ForeignKeyTo))
					{
						return "foreign-key";
					}
					else if (_column.ClrType.Equals("bool", StringComparison.InvariantCultureIgnoreCase))
					{
						return "checkbox";
					}
					else if (_column.ClrType.Equals("int", StringComparison.InvariantCultureIgnoreCase) || _column.ClrType.Equals("long", StringComparison.InvariantCultureIgnoreCase) || _column.ClrType.Equals("double", StringComparison.InvariantCultureIgnoreCase))
					{
						return "number";
					}
					return "text";
				}
			}

			private string _label;
			/// <summary>
			/// Built once from Name and cached. "ID" stays as is. Otherwise a trailing "ID" is cut
			/// and a space goes before each capital inside a word: "DepartmentID" becomes
			/// "Department", "CreatedDate" becomes "Created Date", and "ExternalURI" becomes
			/// "External U R I". Assigning null or "" brings back the computed label on the next
			/// read.
			/// </summary>
			public string Label
			{
				get
				{
					if (string.IsNullOrEmpty(this._label))
					{
						this._label = _column.Name;
						if (this._label != "ID")
						{
							if (this._label.EndsWith("ID", StringComparison.Ordinal))
							{
								this._label = this._label.Substring(0, this._label.Length - 2);
							}
							this._label = Regex.Replace(this._label, @"(\B[A-Z])", " $1");
						}
					}
					return this._label;
				}
				set
				{
					this._label = value;
				}
			}

			public string DocLink { get; set; }

			/// <summary>
			/// A checkbox is never required. Any other editor is required exactly when the column
			/// disallows null.
			/// </summary>
			public bool IsRequired
			{
				get
				{
					return !this.Editor.Equals("checkbox", StringComparison.InvariantCultureIgnoreCase) && !_column.AllowNull;
				}
			}

			public string Options { get; set; }
		}

		public class Column
		{
			/// <summary>
			/// Lowercased-name caches, filled on first read and not refreshed if Name changes
			/// afterwards.
			/// </summary>
			private string _nameLC, _nameLCF;
			[JsonIgnore]
			public Table Table { get; set; }

			[JsonIgnore]
			public bool IsPrimaryKey { get; set; }

			[JsonIgnore]
			public string NullableOperator => (this.ClrType == "string" || this.ClrType == "byte[]" ? "" : (this.AllowNull ? "?" : ""));

			[JsonIgnore]
			public bool AllowNull { get; set; }

			[JsonIgnore]
			public string AllowNullString => this.AllowNull ? "" : "NOT NULL";

			[JsonIgnore]
			public bool IsMasterID { get; set; }

			[JsonIgnore]
			public bool AdditionalOwner { get; set; }

			[JsonIgnore]
			public string UpgradeDefaultValue { get; set; }

			[JsonIgnore]
			public string NameLC
			{
				get
				{
					// FindColumn compares against this value, so Name must be set before the first
					// lookup.
					if (string.IsNullOrEmpty(this._nameLC))
					{
						this._nameLC = this.Name.ToLowerInvariant();
					}
					return this._nameLC;
				}
			}

			[JsonIgnore]
			public string NameLCF
			{
				get
				{
					if (string.IsNullOrEmpty(this._nameLCF))
					{
						this._nameLCF = this.Name.ToLowerFirst();
					}
					return this._nameLCF;
				}
			}

			[JsonIgnore]
			public bool RequireAuditEvent { get; set; }

			public bool IsAlwaysVisible { get; set; }

			public string Size { get; set; }
			public string Name { get; set; }
			public string ForeignKeyTo { get; set; }
			public bool IsShared { get; set; }
			public string DefaultValue { get; set; }
			public string Description { get; set; }

			public Form Form { get; set; }

			/// <summary>
			/// Each column gets a Form bound to itself, so object initializers such as Form = {
			/// Options = ... } in CreateSharedColumns set properties on this instance rather than
			/// on null.
			/// </summary>
			public Column()
			{
				if (Form == null)
				{
					Form = new Form(this);
				}
			}

			public Column(string name, string type, bool allowNull, bool isPrimaryKey)
				: this()
			{
				this.Name = name;
				this.IsPrimaryKey = isPrimaryKey;
				this.AllowNull = allowNull;
				// Type is assigned last. Its setter may overwrite Size and fills every derived
				// type name.
				this.Type = type;
			}

			public Column(Table table, string name, string type, bool allowNull, bool isShared, bool isPrimaryKey, string foreignKeyTo = null, bool isAlwaysVisible = false)
				: this(name, type, allowNull, isPrimaryKey)
			{
				this.Table = table;
				this.IsShared = isShared;
				this.ForeignKeyTo = foreignKeyTo;
				this.IsAlwaysVisible = isAlwaysVisible;
			}

			public override string ToString()
			{
				return this.Name + " [" + this.Type + " " + this.Size + " " + AllowNullString + " " + (this.IsPrimaryKey ? "PRIMARY" : "") + "]";
			}

			/// <summary>
			/// Captures the text inside trailing parentheses, for example "10,0" from
			/// "NUMBER(10,0)".
			/// </summary>
			static Regex reSize = new Regex(@"^\w+\((.*)\)$");

			private string _type;

			[JsonProperty("dbType")]
			public string Type
			{
				get
				{
					return _type;
				}
				set
				{
					// A null or empty value is ignored, leaving the previous type and every
					// derived name unchanged.
					if (string.IsNullOrEmpty(value))
					{
						return;
					}

					_type = value.ToUpperInvariant();

					int ix = _type.IndexOf('(');
					// "varchar(30)" becomes Type "VARCHAR" with Size "30", and SetTypes then gives
					// ClrType "string" and OracleType "VARCHAR2". When the regex fails, the type
					// is still cut at '(' but Size keeps its earlier value. A value without
					// parentheses leaves Size untouched.
					if (ix > 1)
					{
						string pureType = _type.Substring(0, ix);
						var match = reSize.Match(_type);
						if (match.Success)
						{
							this.Size = match.Groups[1].Value;
						}
						_type = pureType;
					}
					SetTypes();
				}
			}

			[JsonProperty(@"type")]
			public string ClrType { get; private set; }

			[JsonIgnore]
			public string EdmType { get; private set; }

			[JsonIgnore]
			public string OracleType { get; private set; }

			[JsonIgnore]
			public string SqliteType { get; private set; }

			[JsonIgnore]
			public string SqlServerType { get; private set; }

			[JsonIgnore]
			public Type DataTableType { get; private set; }

			[JsonIgnore]
			public bool IsStringType => this.Type == "VARCHAR" || this.Type == "NVARCHAR";


			/// <summary>
			/// Every dialect name starts equal to Type, with DataTableType set to string, and only
			/// the listed cases override them. An unlisted type such as "UNIQUEIDENTIFIER" passes
			/// through unchanged, even as ClrType. Size must already be set because the VARCHAR and
			/// NVARCHAR cases read it.
			/// </summary>
			private void SetTypes()
			{
				SqlServerType = this.Type;
				SqliteType = this.Type;
				OracleType = this.Type;
				ClrType = this.Type;
				DataTableType = typeof(string);
				switch (this.Type)
				{
					case "JSON":
					// These types always get Size "MAX", replacing any size parsed from the input.
					case "HTML":
					case "CLOB":
						SqlServerType = "NVARCHAR";
						Size = "MAX";
						SqliteType = "NVARCHAR";
						OracleType = "NCLOB";
						ClrType = "string";
						break;

					case "BLOB":
						SqlServerType = "VARBINARY";
						Size = "MAX";
						SqliteType = "VARBINARY";
						OracleType = "BLOB";
						ClrType = "byte[]";
						DataTableType = typeof(byte[]);
						break;

					case "INT":
						SqliteType = "INTEGER";
						OracleType = "NUMBER(10,0)";
						ClrType = "int";
						DataTableType = typeof(int);
						break;

					case "BIGINT":
						SqliteType = "INTEGER";
						OracleType = "NUMBER(20,0)";
						ClrType = "long";
						DataTableType = typeof(long);
						break;

					case "DATE":
					case "DATETIME":
					case "DATETIME2":
						OracleType = "DATE";
						ClrType = "DateTime";
						DataTableType = typeof(DateTime);
						break;

					case "VARCHAR":
						// VARCHAR(MAX) becomes CLOB in Oracle and any other size becomes VARCHAR2;
						// NVARCHAR below follows the same pattern with NCLOB and NVARCHAR2.
						if (Size == "MAX")
						{
							OracleType = "CLOB";
						}
						else
						{
							OracleType = "VARCHAR2";
						}
						ClrType = "string";
						break;

					case "NVARCHAR":
						if (Size == "MAX")
						{
							OracleType = "NCLOB";
						}
						else
						{
							OracleType = "NVARCHAR2";
						}
						ClrType = "string";
						break;

					case "BIT":
						OracleType = "NUMBER(1,0)";
						ClrType = "bool";
						DataTableType = typeof(bool);
						break;

					case "DECIMAL":
						OracleType = "NUMBER(18,4)";
						ClrType = "decimal";
						DataTableType = typeof(decimal);
						break;

					case "FLOAT":
						OracleType = "DOUBLE PRECISION";
						ClrType = "double";
						DataTableType = typeof(double);
						break;
				}

				SetEdmType();
			}

			/// <summary>
			/// Must run after ClrType is final. Unlisted CLR names go through ToUpperFirst, so
			/// "string" becomes "Edm.String" and "decimal" becomes "Edm.Decimal". A DateTime maps
			/// to Edm.DateTimeOffset rather than Edm.DateTime.
			/// </summary>
			private void SetEdmType()
			{
				string type = "Edm.";
				switch (ClrType)
				{
					case "bool":
						type += "Boolean";
						break;

					case "int":
						type += "Int32";
						break;

					case "long":
						type += "Int64";
						break;

					case "byte[]":
						type += "Binary";
						break;

					case "DateTime":
						type += "DateTimeOffset";
						break;

					default:
						type += ClrType.ToUpperFirst();
						break;

				}
				EdmType = type;
			}

			/// <summary>
			/// Bypasses the Type setter, so the name is neither uppercased nor split into a size.
			/// SetTypes then recomputes every dialect name from _type, including the SqliteType
			/// just assigned. "INTEGER" is first turned into "INT", so the result is ClrType "int"
			/// with SqliteType "INTEGER".
			/// </summary>
			public void SetSqliteType(string type)
			{
				this.SqliteType = type;
				this._type = type;
				switch (this.SqliteType)
				{
					case "INTEGER":
						this._type = "INT";
						break;
				}
				SetTypes();
			}

			/// <summary>
			/// The string becomes Type verbatim. SetTypes then reassigns SqlServerType, and only
			/// names matching one of its cases get mapped CLR and Oracle types.
			/// </summary>
			public void SetSqlServerType(string type)
			{
				this.SqlServerType = type;
				this._type = type;
				SetTypes();
			}

			/// <summary>
			/// Stored verbatim as Type without size parsing, so a value such as "NUMBER(10,0)"
			/// matches no case in SetTypes and all derived names, ClrType included, stay
			/// "NUMBER(10,0)".
			/// </summary>
			public void SetOracleType(string type)
			{
				this.OracleType = type;
				this._type = type;
				SetTypes();
			}
		}

		public class Table : View
		{
			public string TableCategory { get; set; }

			/// <summary>
			/// Entities get string IDs in CreateSharedColumns, while other categories get numeric
			/// IDs.
			/// </summary>
			public bool IsEntity => this.TableCategory == PRIMARY_ENTITY || this.TableCategory == RESULT_ENTITY || this.TableCategory == BASIC_ENTITY;

			public string Description { get; set; }
			public string Label { get; set; }
			public bool AllowDuplicateNames { get; set; }

			[JsonIgnore]
			public bool IsRaw { get; set; }

			[JsonIgnore]
			public bool IsInEntityIndex { get; set; }

			[JsonIgnore]
			public Type CSType { get; set; }

			[JsonIgnore]
			public string ClassInheritsFrom { get; set; }

			[JsonIgnore]
			public string IDPrefix { get; set; }

			/// <summary>
			/// True for any non-empty prefix other than "Manual" in any letter case.
			/// </summary>
			[JsonIgnore]
			public bool IDIsGeneratedSequence => !string.IsNullOrEmpty(this.IDPrefix) && !this.IDPrefix.Equals("Manual", StringComparison.InvariantCultureIgnoreCase);

			[JsonIgnore]
			public bool DoAudit { get; set; }

			[JsonIgnore]
			public bool IsUpdateable { get; set; }

			/// <summary>
			/// Table "Sample" yields "SampleID".
			/// </summary>
			[JsonIgnore]
			public string SequenceID => this.Name + "ID";

			[JsonIgnore]
			public int IDMinDigits { get; set; } = 4;

			public List<string> FormOrder { get; set; } = new List<string>();

			[JsonIgnore]
			public string WriteAccessScope { get; set; } = "Admin";
			[JsonIgnore]
			public string ProjectAssocation { get; set; } = String.Empty;

			public Table(string name)
			{
				this.Name = name;
				// Type.GetType with a bare type name searches only the calling assembly and the
				// core library, and returns null when nothing matches.
				this.CSType = Type.GetType("Oblatec.Core.DataAccess." + name);
			}

            /// <summary>
            /// Case-insensitive lookup through NameLC. A miss throws UserMessageException, and two
            /// columns whose lowercased names match make SingleOrDefault throw
            /// InvalidOperationException.
            /// </summary>
            public Column FindColumn(string name)
			{
				string nameLC = name.LC();
				var col = this.Columns.SingleOrDefault(c => c.NameLC == nameLC);
                if(col == null)
                    throw new UserMessageException("Invalid field name: " + name, "");

				return col;
            }

			/// <summary>
			/// Appends columns without checking for existing ones, so a second call adds
			/// duplicates. Raw tables get none. The order is ID, SortIndex, the creation columns,
			/// the modification columns for updateable tables, and then the category-specific
			/// columns. UpgradeDefaultValue holds SQL literal text, quoted for strings and dates.
			/// </summary>
			public void CreateSharedColumns()
			{
                if (IsRaw)
					return;

                // Entities use a VARCHAR(30) key and every other category uses BIGINT.
                if (IsEntity)
				    Columns.Add(new Column(this, "ID", "VARCHAR(30)", false, true, true, null, true));
				else
					Columns.Add(new Column(this, "ID", "BIGINT", false, true, true, null, true));

				Columns.Add(new Column(this, "SortIndex", "INT", false, true, false, null, true) { UpgradeDefaultValue = "0" });

				Columns.Add(new Column(this, "CreatedDate", "DATE", false, true, false, null, true) { UpgradeDefaultValue = "'01-01-1900'" });
				Columns.Add(new Column(this, "CreatedUtc", "DATETIME2", false, true, false, null, true) { UpgradeDefaultValue = "'01-01-1900'" });

				Columns.Add(new Column(this, "CreatedBy", "VARCHAR(30)", false, true, false, "User", true) { UpgradeDefaultValue = "'[N/A]'" });

				if (this.IsUpdateable)
				{
					Columns.Add(new Column(this, "Version", "INT", false, true, false, null, true) { UpgradeDefaultValue = "0" });
					Columns.Add(new Column(this, "ModifiedDate", "DATE", false, true, false, null, true) { UpgradeDefaultValue = "'01-01-1900'" });
					Columns.Add(new Column(this, "ModifiedUtc", "DATETIME2", false, true, false, null, true) { UpgradeDefaultValue = "'01-01-1900'" });
					Columns.Add(new Column(this, "ModifiedBy", "VARCHAR(30)", false, true, false, "User", true) { UpgradeDefaultValue = "'[N/A]'" });
				}
				
                // The status, name, department, type and JSON columns go only to PrimaryEntity and
                // ResultEntity, not to BasicEntity.
                if (this.TableCategory == PRIMARY_ENTITY || this.TableCategory == RESULT_ENTITY)
				{
					// The nested initializer sets Options on the Form the constructor created; it
					// does not replace that Form.
					var col = new Column(this, "Status", "VARCHAR(30)", false, true, false, null, true) {
						Form =
						{
							Options = "editor:select"
						}
					};
					Columns.Add(col);
					Columns.Add(new Column(this, "Name", "NVARCHAR(850)", false, true, false, null, true));
					Columns.Add(new Column(this, "DepartmentID", "VARCHAR(30)", true, true, false, "Department", true));
					Columns.Add(new Column(this, "Type", "VARCHAR(100)", false, true, false, null, true));
					Columns.Add(new Column(this, "Attributes", "JSON", true, true, false, null, false));
					Columns.Add(new Column(this, "Tags", "JSON", true, true, false, null, false));
				}

                // Category-specific extras. Tables of any other category receive only the generic
                // columns above.
                switch(this.TableCategory)
				{
					case PRIMARY_ENTITY:
                        Columns.Add(new Column(this, "Description", "NVARCHAR(MAX)", true, true, false, null, false));
                        Columns.Add(new Column(this, "UserID", "VARCHAR(30)", true, true, false, "User", true));
                        Columns.Add(new Column(this, "ExternalURI", "NVARCHAR(MAX)", true, true, false, null, true));
                        Columns.Add(new Column(this, "ExternalID", "NVARCHAR(MAX)", true, true, false, null, true));
                        Columns.Add(new Column(this, "ExternalSystem", "VARCHAR(30)", true, true, false, null, true));
                        break;

					case RESULT_ENTITY:
                        Columns.Add(new Column(this, "ResultSetID", "VARCHAR(30)", false, true, false, "ResultSet", true));
                        break;

					case BASIC_ENTITY:
                        Columns.Add(new Column(this, "UserID", "VARCHAR(30)", true, true, false, "User", true));
                        break;
				}
			}
		}

		/// <summary>
		/// Base for Table, holding the naming, column list and read scope shared by views and
		/// tables.
		/// </summary>
		public class View
		{
			[JsonIgnore]
			public string AppPrefix { get; set; }
			public string Group { get; set; }
			public string Name { get; set; }

			[JsonIgnore]
			public string FullName
			{
				get
				{
					// With Group "G" and Name "Sample", a table is "G_Sample" and a view is
					// "G_V_Sample". An AppPrefix "X" makes them "G_X_Sample" and "G_V_X_Sample".
					string prefix = this is Table ? this.Group : this.Group + "_V";
					if (!string.IsNullOrEmpty(AppPrefix))
						return prefix + "_" + AppPrefix + "_" + Name;
					else
						return prefix + "_" + Name;
				}
			}

			[JsonIgnore]
			public string SqlView { get; set; }

			public List<Column> Columns { get; set; } = new List<Column>();

			public override string ToString()
			{
				return this.FullName;
			}
			[JsonIgnore]
			public string ReadAccessScope { get; set; } = "Admin";
		}
	

        /// <summary>
        /// Views are searched before tables, so a view hides a table with the same name. Names
        /// compare case-insensitively, and duplicates within one list make SingleOrDefault throw.
        /// </summary>
        public Datamodel.View FindView(string name)
		{
			var vw = Views.SingleOrDefault(v => v.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
			if (vw == null)
			{
				vw = Tables.SingleOrDefault(t => t.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
			}

			if (vw == null)
			{
				throw new UserMessageException("Could not find view: " + name, "");
			}
			return vw;
		}

        public Datamodel.Table FindTable(string name)
		{
			var tbl = Tables.SingleOrDefault(t => t.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
			if (tbl == null)
			{
				throw new UserMessageException("Could not find table: " + name, "");
			}
			return tbl;
		}

        /// <summary>
        /// The copy shares the same Table and View objects, and its DataAccess and Sequences fall
        /// back to defaults. A table whose read and write scopes are both null or contain "None" is
        /// kept only if ClassInheritsFrom is "ResultEntity"; every other table is kept. Views are
        /// kept only when ReadAccessScope is non-null and lacks "None".
        /// </summary>
        public Datamodel GetAdminDatamodel()
        {
            return new Datamodel()
            {
                Tables = Tables.Where(x => (x.ReadAccessScope == null || x.ReadAccessScope.Contains("None")) && (x.WriteAccessScope == null || x.WriteAccessScope.Contains("None")) ? x.ClassInheritsFrom == RESULT_ENTITY : true).ToList(),
                Views = Views.Where(x => x.ReadAccessScope != null && !x.ReadAccessScope.Contains("None")).ToList()
            };
        }

        /// <summary>
        /// A table is kept when either scope contains one of the allowed words, or when it inherits
        /// from ResultEntity. The default scope "Admin" matches none of the words, so a table left
        /// at defaults is dropped unless it inherits from ResultEntity.
        /// </summary>
        public Datamodel GetNonAdminDatamodel()
        {
            return new Datamodel()
            {
                Tables = Tables.Where(x => (_allowedAccessScopes.Any(a => x.ReadAccessScope?.Contains(a) == true)) || _allowedAccessScopes.Any(a => x.WriteAccessScope?.Contains(a) == true) || x.ClassInheritsFrom == RESULT_ENTITY).ToList(),
                Views = Views.Where(x => _allowedAccessScopes.Any(a => x.ReadAccessScope?.Contains(a) == true)).ToList()
            };
        }

        /// <summary>
        /// Matches by FullName, so Group and AppPrefix must agree as well as Name. Loaded views
        /// with no match are skipped. The matched view takes the loaded list object itself, not a
        /// copy.
        /// </summary>
        public void UpdateViewColumns(List<View> loadedViews)
        {
            foreach (var view in loadedViews)
            {
                var viewToUpdate = this.Views.FirstOrDefault(v => v.FullName == view.FullName);
                if (viewToUpdate != null) viewToUpdate.Columns = view.Columns;
            }
        }
    }
}
