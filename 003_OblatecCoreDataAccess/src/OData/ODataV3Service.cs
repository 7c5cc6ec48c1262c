/*
 * Renders OData v3 XML: a service document listing the model's view names, and an Atom feed of
 * rows for one view. For a feed, QueryFromODataURL resolves the view and query string against the
 * model, an adapter from the data access manager runs it, and each row becomes an entry whose
 * properties are typed by each column's EdmType. Every host, name and value placed into the markup
 * passes through XmlText first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.DataAccess.Queries;
using Oblatec.Core.DataAccess.Queries.Definitions;
using Oblatec.Core.DataAccess.Managers;
using Microsoft.Extensions.Primitives;
using Oblatec.Core.Infrastructure;
namespace Oblatec.Core.DataAccess.OData
{
	public class ODataV3Service : ODataService
	{
		public ODataV3Service(Datamodel model, IDataAccessManager dam) : base(model, dam)
		{
		}

		/// <summary>
		/// Escapes the five XML special characters so names and values can go into both text and
		/// attribute content; null becomes an empty string, not "null". Booleans, dates and numbers
		/// take the XML form of their Edm type.
		/// </summary>
		private static string XmlText(object value)
		{
			// The DateTimeOffset constructor reads the DateTime's Kind: Utc values get a zero
			// offset, while Local and Unspecified values get the machine's local offset.
			return value == null ? string.Empty : SecurityElement.Escape(value switch
			{
				bool b => XmlConvert.ToString(b),
				DateTime d => XmlConvert.ToString(new DateTimeOffset(d)),
				_ => Convert.ToString(value, CultureInfo.InvariantCulture)
			});
		}

		/// <summary>
		/// Lists only the view names from the model, never tables. The HashSet keeps one collection
		/// per distinct Name even when views in different groups share it.
		/// </summary>
		public override string GetRootAtomFeed(string hostname)
		{
			StringBuilder result = new StringBuilder();
			result.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");

			result.Append($"<service xmlns=\"http://www.w3.org/2007/app\" xmlns:atom=\"http://www.w3.org/2005/Atom\" xml:base=\"{XmlText(hostname)}/ODataV3/\">");
			result.Append("<workspace>");
			result.Append("<atom:title>Default</atom:title>");
			foreach (var view in _model.Views.Select(x => x.Name).ToHashSet())
			{
				result.Append($"<collection href=\"{XmlText(view)}\">");
				result.Append("<atom:title>" + XmlText(view) + "</atom:title>");
				result.Append("</collection>");
			}
			result.Append("</workspace>");
			result.Append("</service>");
			return result.ToString();
		}

		public override string GetEntitySetAtomFeed(string hostname, string view, IEnumerable<KeyValuePair<string, StringValues>> queryString = null)
		{
			var definition = new QueryFromODataURL(_model, view, queryString, true);

			// The adapter is disposed only after every row has been written.
			using (var adapter = _dam.CreateAdapter())
			{
				var queryResult = adapter.ExecuteQueryDefinition(definition);
				StringBuilder result = new StringBuilder();
				result.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
				result.Append("<feed xml:base=\"" + XmlText(hostname) +"/ODataV3/\" xmlns=\"http://www.w3.org/2005/Atom\" xmlns:d=\"http://schemas.microsoft.com/ado/2007/08/dataservices\" xmlns:m=\"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata\">");
				result.Append("<id>" + XmlText(hostname) + "/odata/" + XmlText(definition.View.Name) + "</id>");
				result.Append("<title type=\"text\">" + XmlText(definition.View.Name) + "</title>");
				result.Append("<link rel=\"self\" title=\"" + XmlText(definition.View.Name) + "\" href=\"" + XmlText(definition.View.Name) + "\" />");
				foreach (var row in queryResult.Rows)
				{
					result.Append("<entry>");
					// The entry id and edit link both read row["ID"], so each queried view needs
					// an ID column.
					result.Append($"<id>{XmlText(hostname)}/odata/{XmlText(definition.View.Name)}({XmlText(row["ID"])})</id>");
					result.Append("<category term=\"" + XmlText(definition.View.Name) + "\" scheme=\"http://schemas.microsoft.com/ado/2007/08/dataservices/scheme\" />");
					result.Append($"<link rel=\"edit\" title=\"{XmlText(definition.View.Name)}\" href=\"{XmlText(definition.View.Name)}({XmlText(row["ID"])})\" />");
					result.Append("<title />");
					result.Append("<author><name/></author>");
					result.Append("<content type=\"application/xml\">");
					result.Append("<m:properties>");

					foreach (var column in definition.View.Columns)
					{
						// Column names go into element names without escaping, so each must
						// already be a valid XML name.
						result.Append("<d:" + column.Name + " m:type=\"" + column.EdmType + "\"");
						var value = row[column.Name];
						// A null value becomes a self-closing element marked m:null="true" rather
						// than an empty element.
						if (value == null)
						{
							result.Append(" m:null=\"true\"/>");
						}
						else
						{
							result.Append(">");
							result.Append(XmlText(value));
							result.Append("</d:" + column.Name + ">");
						}
					}

					result.Append("</m:properties>");
					result.Append("</content>");
					result.Append("</entry>");
				}
				result.Append("</feed>");
				return result.ToString();
			}
		}
	}
}
