using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess.Adapters;
using Oblatec.Core.DataAccess.Managers;
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.DataAccess.Queries.Definitions;
using Oblatec.Core.Infrastructure;
using static Oblatec.Core.DataAccess.Queries.QueryDefinition;

namespace Oblatec.Core.DataAccess.Queries
{
	/// <summary>
	/// The DatasetQueryRunner receives queries JSON, validates them, runs the query, post-processes and
	/// then returns the JSON.
	///
	/// 1. Validates queries so that the possibility for attacks are non-existent
	/// 2. Runs the queries
	/// </summary>
	public class DatasetQueryRunner : IDisposable
	{
		/// <summary>
		/// The database context for queries, always filtered by user, if possible
		/// </summary>
		private readonly OblatecDBContext _db;
		/// <summary>
		/// The database adapter for the backend being used
		/// </summary>
		private readonly IDatabaseAdapter _adapter;

		private readonly Datamodel.Table _fileTable;
		private readonly Datamodel.Table _noteTable;
		private readonly Datamodel _model;

		/// <summary>
		/// Create a query runner for running datasets
		/// </summary>
		/// <param name="dam">The dataaccess setup for getting the correct backends</param>
		/// <param name="model">The datamodel for the server</param>
		public DatasetQueryRunner(IDataAccessManager dam, Datamodel model)
		{
			_model = model;
			_db = dam.CreateEFContext();
			_adapter = dam.CreateAdapter();
			_fileTable = _model.FindTable("File");
			_noteTable = _model.FindTable("Note");
		}

		/// <summary>
		/// Execute a query, provided by the dataset definition. This just calls the recursive overload with the parent object and level set.
		///
		/// The results are named json fragments that are serialized separately into the dataset
		/// </summary>
		/// <param name="queries"></param>
		/// <returns></returns>
		public Dictionary<string, object> Execute(JArray queries)
		{
			return ExecuteRecursive(queries, null, 0, new DatasetQueryScope());
		}

		/// <summary>
		/// Wherein you actually execute the queries
		/// </summary>
		/// <param name="queries"></param>
		/// <param name="parent"></param>
		/// <returns></returns>
		private Dictionary<string, object> ExecuteRecursive(JArray queries, DynamicEntity parent, int level, DatasetQueryScope parentScope)
		{
			//Create a safe guard for query recursion
			if(level > 50)
				throw new UserMessageException("Max query nesting levels exceeded");

			Dictionary<string, object> results = new Dictionary<string, object>();
			// The scope wraps this level's results, so lookups can see entities defined earlier at
			// this level and in parent scopes.
			DatasetQueryScope scope = new DatasetQueryScope(results, parentScope);

			if(queries == null)
				return results;

			foreach (JObject q in queries)
			{
				string eClass = q["eClass"]?.Value<string>();
				string view = q["view"]?.Value<string>();
				string alias = q["alias"]?.Value<string>();
				string collectionName = q["collection"]?.Value<string>();
				string entityName = q["entity"]?.Value<string>();
				//Includes for sub-objects on this level (files, notes, children)
				IEnumerable<string> include = q.GetValue("include", StringComparison.InvariantCultureIgnoreCase)?.Values<string>();
				List<DynamicEntity> rowSet = new List<DynamicEntity>();

				// The checks run in the order entity, alias, collection; a query with several
				// names is handled only by the first one present.
				if (!string.IsNullOrWhiteSpace(entityName))
				{
					try
					{
						DynamicEntity currentEntity = QueryEntity(eClass, q, scope);
						rowSet.Add(currentEntity);
						// QueryEntity may return null here, and the null is stored under the
						// entity name without an error, unlike the alias branch.
						results[entityName] = rowSet[0];
					}
					catch (Exception e)
					{
						throw new UserMessageException($"Error populating entity {entityName}: {e.Message}");
					}
				}
				else if (!string.IsNullOrWhiteSpace(alias))
				{
					//XRefid is a special case which actually doesn't return a collection
					DynamicEntity currentEntity = QueryEntity(eClass, q, scope);

					if(currentEntity == null)
						throw new UserMessageException($"Error populating alias {alias}: no entity found");

					rowSet.Add(currentEntity);
					results[alias] = rowSet[0];
				}
				else if (!string.IsNullOrWhiteSpace(collectionName))
				{
					//This is a collection of rows which are collected into one ResultSet
					try
					{
						// With no eClass the query runs against a view and skips the status filter
						// and column slicing.
						if (string.IsNullOrWhiteSpace(eClass))
							rowSet.AddRange(QueryView(view, q, scope));
						else
							rowSet.AddRange(QueryEntities(eClass, q, scope));
					}
					catch (Exception e)
					{
						throw new UserMessageException(e, $"Error populating collection {collectionName}: {e.Message}");
					}

					results[collectionName] = rowSet;
				}
				else
					throw new UserMessageException("Please provide either a collection-name or an alias");

				//Recursively process queries below this scope, this is simply the queries JSON prop
				if (q["queries"] != null)
				{
					foreach (DynamicEntity currentRecord in rowSet)
					{
						// Sub-queries are allowed only under PrimaryEntity or ResultEntity tables
						// and run once for each row, with each row becoming "parent" in the scope
						// in turn.
						Datamodel.Table table = _model.FindTable(eClass);
						if(table.TableCategory != "PrimaryEntity" && table.TableCategory != "ResultEntity")
							throw new UserMessageException("You can only make sub queries in primary or result entities");

						scope.Add("parent", currentRecord);
						// Each row gets its nested results in its own Detail field.
						currentRecord["Detail"] = ExecuteRecursive(q["queries"] as JArray, currentRecord, level + 1, scope);
					}
				}

				//Then we need to retrieve any child/secondary objects, but not subqueries, so we process those directly
				AddInclude(eClass, rowSet, include);
			}

			//Clear the scope of the parent in all cases
			if(results.ContainsKey("parent"))
				results.Remove("parent");

			return results;
		}

		/// <summary>
		/// Add all included data to all rows in the current rowset
		/// </summary>
		/// <param name="eClass"></param>
		/// <param name="currentRowSet"></param>
		/// <param name="include"></param>
		private void AddInclude(string eClass, List<DynamicEntity> currentRowSet, IEnumerable<string> include)
		{
			if(include == null)
				return;

			// Rows whose accessType is "None" are left out of the ID list, so they receive empty
			// file and note lists; a row without accessType throws here.
			List<string> ids = currentRowSet.Where(r => !r.Value<string>("accessType").Equals("None")).Select(r => r.ID).ToList();
			if (include.Contains("files", StringComparer.InvariantCultureIgnoreCase))
			{
				// Files of a ResultSet are matched by resultSetID; files of other classes are
				// matched by subjectID together with subjectClass.
				bool isRS = eClass.Equals("ResultSet", StringComparison.InvariantCultureIgnoreCase);
				//Query files and add them to the record set
				QueryDefinition query = new QueryDefinition()
				{
					View     = _fileTable,
					IncludeRedacted = true,
					IncludeEClassColumn = false,
					IncludeAccessTypeColumn = false
				};
				if (isRS)
				{
					query.AddFilter(new Filter(new Field("resultSetID"), "in", ids), "OR");
				}
				else
				{
					query.AddFilter(new Filter(new Field("subjectID"), "in", ids), "OR");
					query.AddFilter(new Filter(new Field("subjectClass"), "eq", eClass), "AND");
				}

				QueryResult resultTable = _adapter.ExecuteQueryDefinition(query);
				foreach (DynamicEntity row in currentRowSet)
				{
					// Files are grouped in memory by comparing the matching column with each row's
					// ID, using one query for the whole row set.
					row["files"] = resultTable.Rows.Where(r => r.Value<string>(isRS ? "resultSetID" : "subjectID") == row.ID).ToList();
				}
			}

			if (include.Contains("notes", StringComparer.InvariantCultureIgnoreCase))
			{
				//Query notes and attach them to the record set
				QueryDefinition query = new QueryDefinition()
				{
					View = _noteTable,
					IncludeRedacted = true,
					IncludeEClassColumn = false,
					IncludeAccessTypeColumn = false
				};
				query.AddFilter(new Filter(new Field("subjectID"), "in", ids), "OR");
				query.AddFilter(new Filter(new Field("subjectClass"), "eq", eClass), "AND");

				QueryResult resultTable = _adapter.ExecuteQueryDefinition(query);
				foreach (DynamicEntity row in currentRowSet)
				{
					// Notes are grouped in memory by subjectID, using one query for the whole row
					// set.
					row["notes"] = resultTable.Rows.Where(r => r.Value<string>("subjectID") == row.ID).ToList();
				}
			}
		}

		/// <summary>
		/// Execute a query that returns on DynamicEntity (row/document) only.
		/// </summary>
		/// <param name="qItem"></param>
		/// <returns>Returns the DynamicEntity that results, or null if no data found</returns>
		private DynamicEntity QueryEntity(string eClass, JObject qItem, DatasetQueryScope scope)
		{
			QueryFromJSON query = new QueryFromJSON(_model, eClass, qItem, scope);

			// Discarded, blocked and similar records are filtered out before the query runs.
			AddStatusExcludeFilter(query);

			// A from-xref takes priority; a to-xref is used only when there is no from-xref.
			if (qItem["xref"] != null && qItem["xref"]["from"] != null)
			{
				//If we have a from-xref, that is only ever valid as a entity result, not aggregated, since it filters further.
				query.XRefFromID = scope.ProcessLookup(qItem["xref"].Value<string>("from"));
				query.XRefType = qItem["xref"].Value<string>("type");
			}
			else if (qItem["xref"] != null && qItem["xref"]["to"] != null)
			{
				//If we have a to-xref, that is only ever valid as a entity result, not aggregated, since it filters further.
				query.XRefToID = scope.ProcessLookup(qItem["xref"].Value<string>("to"));
				query.XRefType = qItem["xref"].Value<string>("type");
			}

			//Execute and return first row
			return _adapter.ExecuteQueryDefinition(query).Rows.FirstOrDefault();
		}

		private IEnumerable<DynamicEntity> QueryEntities(string eClass, JObject qItem, DatasetQueryScope scope)
		{
			QueryFromJSON query = new QueryFromJSON(_model, eClass, qItem, scope);

			AddStatusExcludeFilter(query);

			List<DynamicEntity> resultTable = _adapter.ExecuteQueryDefinition(query).Rows;
			// Each operation replaces its timeseries field in every row with only the requested
			// columns.
			foreach (Operation operation in query.Operations)
			{
				Slice(operation, resultTable);
			}
			return resultTable;
		}

		private IEnumerable<DynamicEntity> QueryView(string view, JObject qItem, DatasetQueryScope scope)
		{
			QueryFromJSON query = new QueryFromJSON(_model, view, qItem, scope);
			return _adapter.ExecuteQueryDefinition(query).Rows;
		}

		private void Slice(Operation operation, List<DynamicEntity> rows)
		{
			//No need to slice anything without rows
			if (rows.Count < 1)
				return;

			//Iterate through all rows or documents
			foreach (DynamicEntity document in rows)
			{
				//Retrieve the value of the timeseries (JRaw)
				JToken docValue = (JToken) document[operation.Field.LC()];

				JToken colTitles = docValue["colTitles"];
				//Find index of all required columns
				Dictionary<string, int> columnIndexes = new Dictionary<string, int>();
				operation.Columns.ForEach(c =>
				{
					for (int i = 0; i < colTitles.Count(); i++)
					{
						// When a title appears more than once, the last matching index wins; a
						// requested column with no title is missing from the map and makes the row
						// lookup below throw.
						if (colTitles[i].ToString() == c)
							columnIndexes[c] = i;
					}
				});

				//Replace timeseries property with the filtered one
				JObject finalDoc = new JObject();
				// Output columns follow the order of operation.Columns, not the source order; for
				// example, columns [b,a] over titles [a,b,c] give rows of [row[1],row[0]].
				finalDoc["colTitles"] = new JArray(operation.Columns.Select(c => new JValue(c)).ToArray());
				JArray rowsArray = new JArray();
				foreach (JToken subRow in docValue["timeSeries"])
				{
					//Skip rows that lack one of the requested columns
					if(operation.Columns.Any(c => subRow.Count() <= columnIndexes[c]))
						continue;

					object[] values = operation.Columns.Select(c => subRow[columnIndexes[c]]).ToArray();
					rowsArray.Add(new JArray(values));
				}
				finalDoc["timeSeries"] = rowsArray;
				document[operation.Field.LC()] = finalDoc;
			}
		}

		/// <summary>
		/// Automatically adds a filter to exclude the records that have the status 'Discarded', as it should not
		/// be available for access ever.
		/// </summary>
		/// <param name="query"></param>
		private void AddStatusExcludeFilter(QueryDefinition query)
		{
			if (query.View.Columns.ContainsName("Status"))
			{
				// Records in any of these states stay hidden from dataset queries; tables with no
				// Status column are left unfiltered.
				Filter statusFilter = new Filter(new Field("Status"), "not_in", new List<string>{"None", "Blocked", "Discarded", "Canceled", "Creating"});
				query.AddFilter(statusFilter, "AND");
			}
		}

		public void Dispose()
		{
			// Disposes the EF context and adapter created in the constructor, which this runner
			// owns.
			_db.Dispose();
			_adapter.Dispose();
		}
	}
}
