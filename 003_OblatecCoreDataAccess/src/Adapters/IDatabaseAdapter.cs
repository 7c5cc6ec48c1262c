using System;
using System.Collections.Generic;
using System.Data;
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.DataAccess.Queries;

namespace Oblatec.Core.DataAccess.Adapters
{
    /// <summary>
    /// Database-neutral contract that each adapter implements over one connection and an optional
    /// transaction.
    /// </summary>
    public interface IDatabaseAdapter : IDisposable
    {
        IDbConnection Connection { get; }
        /// <summary>
        /// Null when no transaction is open.
        /// </summary>
        IDbTransaction Transaction { get; }

        void BeginTransaction();
        void CommitTransaction();
        void RollbackTransaction();

        /// <summary>
        /// Used to execute an INSERT/UPDATE/DELETE statement.
        /// </summary>
        /// <param name="sql">A SQL statement to execute. Refer to your database's documentation for the correct syntax.</param>
        /// <param name="parameters">The parameters to use in the statement given the database's syntax. For example, @NameOfColumn for MSSQL</param>
        /// <returns>the number of rows modified</returns>
        int ExecuteNonQuery(string sql, params object[] parameters);

        /// <summary>
        /// Used to get a single scalar value in a database (such as a SUM or COUNT).
        /// </summary>
        /// <param name="sql">A SQL statement to execute. Refer to your database's documentation for the correct syntax.</param>
        /// <param name="parameters">The parameters to use in the statement given the database's syntax.</param>
        /// <returns>the value, as an object, to be converted by the caller</returns>
        object ExecuteScalar(string sql, params object[] parameters);

        /// <summary>
        /// Used to perform data selection. Don't forget to close the DataReader.
        /// </summary>
        /// <param name="sql">A SQL statement to execute. Refer to your database's documentation for the correct syntax.</param>
        /// <param name="parameters">The parameters to use in the statement given the database's syntax.</param>
        /// <returns>a DataReader with results in it</returns>
        IDataReader ExecuteReader(string sql, params object[] parameters);

        /// <summary>
        /// Used to execute a SQL statement that contains more than one statement in it.
        /// </summary>
        /// <param name="sql">A SQL statement to execute. Refer to your database's documentation for the correct syntax.</param>
        /// <param name="parameters">The parameters to use in the statement given the database's syntax.</param>
        void ExecuteMultiStatementSql(string sql, params object[] parameters);

        /// <summary>
        /// Used to retrieve the database structure into a Datamodel. This will produce table-based results, including external tables and will retrieve the sequences as well.
        /// </summary>
        /// <returns>the database's structure in a Datamodel</returns>
        Datamodel LoadDatabaseTables();

        /// <summary>
        /// Used to retrieve the database structure into a Datamodel. This will produce view-based results and will ignore any tables.
        /// </summary>
        /// <returns>the database's views in a Datamodel</returns>
        List<Datamodel.View> LoadDatabaseViews();
        
        /// <summary>
        /// Executes a QueryDefinition against the database and returns results.
        /// </summary>
        /// <param name="query">the QueryDefinition to execute</param>
        /// <returns>A QueryResult with results against the database. The Count on the QueryResult indicates the maximum results this query could return.</returns>
        QueryResult ExecuteQueryDefinition(QueryDefinition query);

        /// <summary>
        /// Runs an entity index search for the given term.
        /// </summary>
        QueryResult ExecuteEntityIndexQuery(string searchTerm);

        /// <summary>
        /// Fetches an entity out of the database that matches the provided ID and EClass.
        /// </summary>
        /// <param name="id">the ID of the entity to fetch.</param>
        /// <param name="entityClass">the EClass of the entity to fetch</param>
        /// <returns>a DynamicEntity whose fields are the columns in the result for the entity.</returns>
        DynamicEntity FetchEntity(string id, string entityClass);

        /// <summary>
        /// Reports whether the entity with this ID and EClass can be edited.
        /// </summary>
        bool CanEdit(string id, string entityClass);
        void DeleteAssociatedRecord(long id, string entityClass);

        /// <summary>
        /// Deletes an entity out of a database. If ID and EClass matches an entity in the model in multiple places it will delete it, if necessary, from all tables.
        /// </summary>
        /// <param name="id">the ID of the entity to delete</param>
        /// <param name="entityClass">the EClass of the entity to delete</param>
        void DeleteEntity(string id, string entityClass);
        /// <summary>
        /// Inserts entities into the database. It will insert based on the DynamicEntity's EClass and insert into all tables matching.
        /// </summary>
        /// <param name="entitiesToInsert">a list of DynamicEntities to insert into the database.</param>
        void InsertEntities(List<DynamicEntity> entitiesToInsert);
        /// <summary>
        /// Updates entities in the database. Will work on all matching EClasses on all matching tables (such as Core.File and Core.Registration would be affected by either).
        /// </summary>
        /// <param name="entitiesToUpdate">a list of DynamicEntities with fresh data to update.</param>
        void UpdateEntities(List<DynamicEntity> entitiesToUpdate);
        /// <summary>
        /// Used to create a sequentially generated identification number for entities.
        /// </summary>
        /// <param name="requests">the number of IDs to create based on a known sequence from the datamodel.</param>
        /// <returns>the created IDs in a CreatedIDs object.</returns>
        List<CreatedIDs> CreateIDs(List<CreatedIDs> requests);
    }
}
