/*
 * Contract for building ADO.NET commands from entity queries, one at a time or as a batch, and for
 * reading a command's results.
 */
using System;
using System.Collections.Generic;
using System.Data;
using VALRELIO.Runtime.EntityService.Query;

namespace VALRELIO.Runtime.EntityService.Entity
{
    public interface INativeQuery
    {
        string MultipleQueriesSeparator { get; }

        bool SupportsMultipleQueries { get; }

        IDbCommand CreateBatcherSqlCommand(IEntityQuery entityQuery);

        IDbCommand[] CreateBatcherSqlCommands(IEnumerable<IEntityQuery> entityQueries);

        /// <summary>
        /// The data reader is handed to the callback instead of being returned, since the method is
        /// void.
        /// </summary>
        void ExecuteReader(IDbCommand cmd, Action<IDataReader> reader);
    }
}
