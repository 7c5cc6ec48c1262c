using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Oblatec.Core.DataAccess.Queries
{
	/// <summary>
	/// Serves a as a dynamic entity within the Oblatec system; not created by EF - only for doing
	/// Dynamic queries. This object must be serializable to JSON without a problem, so that adapters for
	/// other backends can serialize from SQL to BSON, and vise versa
	/// </summary>
	public class DynamicEntity : Dictionary<string, object>
	{
		//Actually allow this to be null if we are creating a fully qualified default query
		[JsonIgnore]
		public Model.Datamodel.Table Table { get; private set; }

		[JsonIgnore]
		public EntityState State { get; set; }

		[JsonIgnore]
		public string ID
		{
			// Returns null when there is no ID key; a non-string ID value makes the cast throw.
			get
			{
				if (!HasField("ID"))
					return null;
				return Value<string>("ID");
			}
			set
			{
				this["ID"] = value;
			}
		}

		/// <summary>
		/// Keys ignore case, so "ID", "id" and "Id" all address the same field.
		/// </summary>
		public DynamicEntity() : base(StringComparer.InvariantCultureIgnoreCase)
		{
		}

		public DynamicEntity(Model.Datamodel.Table table, EntityState state = EntityState.Query) : this()
		{
			Table = table;
			State = state;
		}

		public List<DynamicEntity> GetList(string fieldName)
		{
			// Throws if the field is missing or holds anything other than a List<DynamicEntity>.
			return (List<DynamicEntity>) this[fieldName];
		}

		public object Value(string fieldName)
		{
			if(!HasField(fieldName))
				return null;
			return this[fieldName];
		}

		public T Value<T>(string fieldName)
		{
			// A missing field gives null, which casts to a reference type but throws for a value
			// type T.
			return (T)Value(fieldName);
		}

		public bool HasField(string fieldName)
		{
			return Keys.Contains(fieldName);
		}

		public override string ToString()
		{
			return "{\n" + string.Join(",\n ", Keys.Select(k => $"{k}: {this[k]}")) + "\n}";
		}

		public enum EntityState
		{
			Query,
			Insert,
			Update
		}
	}
}
