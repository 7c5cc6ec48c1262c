using System.Collections.Generic;

namespace Oblatec.Core.DataAccess.Queries {
    /// <summary>
    /// A result from a query definition which is an IEnumberable of dynamic entities
    /// </summary>
    public class QueryResult {

        #region Public Properties

        /// <summary>
        /// Total actual row count
        /// </summary>
        public long Total { get; set; }

        /// <summary>
        /// Total count of rows returned by the IEnumerable in <see cref="Rows"/>
        /// </summary>
        public long Count => Rows == null ? 0 : Rows.Count;

        public List<DynamicEntity> Rows { get; set; } = new List<DynamicEntity>();

        #endregion Public Properties
    }
}
