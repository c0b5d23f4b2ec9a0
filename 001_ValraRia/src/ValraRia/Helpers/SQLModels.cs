/*
 * Plain data holders for database calls: a connection string paired with a database system, a
 * stored procedure name with its parameter list, and one parameter's label, value and related
 * settings.
 */
using System;
using System.Collections.Generic;
using ValraRia.Properties;
using Constants = ValraRia.Constants;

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
        public ProcedureModel()
        {
            // Params starts as an empty list, so callers can add to it, and the connector can loop
            // over it, without a null check.
            Params = new List<ParameterModel>();
        }
        public string Name { get; set; }


        public List<ParameterModel> Params { get; set; }
    }

    public class ParameterModel
    {
        public string Label { get; set; }
        public object Type { get; set; }
        public object Value { get; set; }
        public object ParameterDirection { get; set; }
    }
}
