/*
 * Plain data holders for database calls: a connection string paired with a database system kind,
 * and a stored procedure name with its parameter list.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace ValraRia.Helpers
{
    class SQLModels
    {
    }
    public class ConnectionSQLModel
    {
        public string ConnectionString { get; set; }
        public Constants.DBSystemName DBSystem { get; set; }
    }

    public class ProcedureModel
    {
        /// <summary>
        /// Starts Params as an empty list, so parameters can be added without a null check.
        /// </summary>
        public ProcedureModel()
        {
            Params = new List<ParameterModel>();
        }

        public string Name { get; set; }
        public List<ParameterModel> Params { get; set; }
    }

    public class ParameterModel
    {
        public String Label { get; set; }
        /// <summary>
        /// Declared dynamic, so any value is accepted and checked only at run time.
        /// </summary>
        public dynamic Type { get; set; }
        public dynamic Value { get; set; }
        public dynamic ParameterDirection { get; set; }
    }

}
