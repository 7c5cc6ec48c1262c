/*
 * Exposes the data model's views as an OData service. GetMetadataEDMX writes an EDMX document that
 * declares each view once as an entity type and once as an entity set. GetRoot lists the views as
 * entity sets. GetEntitySet turns a view name and URL query into a query definition and runs it
 * through an adapter from the data access manager. Subclasses supply the Atom feed output.
 */
using Microsoft.Extensions.Primitives;
using Oblatec.Core.DataAccess.Adapters;
using Oblatec.Core.DataAccess.Managers;
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.DataAccess.Queries;
using Oblatec.Core.DataAccess.Queries.Definitions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Oblatec.Core.DataAccess.OData
{
    public abstract class ODataService : IODataService
    {
        protected Datamodel _model;
        protected IDataAccessManager _dam;

        public ODataService(Datamodel model, IDataAccessManager dam)
        {
            _model = model;
            _dam = dam;
        }

        /// <summary>
        /// The EntityType of each EntitySet is the Schema's Namespace plus the view name, so
        /// renaming the namespace means changing both places.
        /// </summary>
        public string GetMetadataEDMX()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"<?xml version=""1.0"" encoding=""utf-8""?>");
            sb.Append(@"<edmx:Edmx xmlns:edmx=""http://docs.oasis-open.org/odata/ns/edmx"" Version=""4.0"">");
            sb.Append(@"<edmx:DataServices>");
            sb.Append(@"<Schema xmlns=""http://docs.oasis-open.org/odata/ns/edm"" Namespace=""Oblatec.OData.Views"">");

            foreach(var view in _model.Views)
            {
                sb.AppendLine(@"<EntityType Name=""" + view.Name + @""">");
                
                foreach(var column in view.Columns)
                {
                    sb.Append(@"<Property Name=""" + column.Name + @""" Type=""" + column.EdmType + @"""/>");
                }

                sb.Append(@"</EntityType>");
            }

            sb.Append(@"<EntityContainer Name=""DefaultContainer"">");
            foreach(var view in _model.Views)
            {
                sb.Append(@"<EntitySet Name=""" + view.Name + @""" EntityType=""Oblatec.OData.Views." + view.Name + @"""/>");
            }
            sb.Append(@"</EntityContainer>");

            sb.Append(@"</Schema>");
            sb.Append(@"</edmx:DataServices>");
            sb.Append(@"</edmx:Edmx>");

            return sb.ToString();
        }

        public ODataSetPayload GetRoot()
        {
            return new ODataSetPayload
            {
                Value = _model.Views.Select(x => new Dictionary<string, object>
                {
                    { "name", x.Name },
                    { "kind", "EntitySet" },
                    { "url", x.Name }
                })
            };
        }

        /// <summary>
        /// Name is taken from the resolved q.View, so the payload's context ends in "#" plus that
        /// view's name. Hostname is not set here and is left to the caller.
        /// </summary>
        public ODataSetPayload GetEntitySet(string view, IEnumerable<KeyValuePair<string, StringValues>> queryString = null)
        {
            QueryDefinition q = new QueryFromODataURL(_model, view, queryString, true);

            // Each call opens its own adapter and disposes it when the using block ends, after the
            // rows have been read into the payload.
            using(IDatabaseAdapter db = _dam.CreateAdapter())
            {
                QueryResult r = db.ExecuteQueryDefinition(q);

                return new ODataSetPayload
                {
                    Name = q.View.Name,
                    Value = r.Rows
                };
            }
        }

        public abstract string GetRootAtomFeed(string hostname);

        public abstract string GetEntitySetAtomFeed(string hostname, string view, IEnumerable<KeyValuePair<string, StringValues>> queryString = null);
    }
}
