/*
 * Looks up the parameter names of a PostgreSQL function in the system catalog, and turns a text
 * type name plus a string value into an NpgsqlDbType and a typed value for building command
 * parameters. GetNpgsqlDbTypeAndValue first passes the type name through NormalizeDataType, which
 * lowercases it, trims it, notes and strips a trailing "[]" and removes any parenthesized length
 * or precision. Array types then go through HandleArrayParameter and ParseArrayValue, and scalars
 * go through the method's own switch. Each result is a dictionary with the keys "NpgsqlDbType" and
 * "Value", and unrecognized type names fall back to Text. The class holds no state, and each
 * lookup opens and disposes its own connection.
 */
using WelveRio.Models.IRepositoryHelpers;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace WelveRio.RepositoryHelpers
{
    public class ManageQueryRepositoryPostgreSQLHelper : IManageQueryRepositoryPostgreSQLHelper
    {
        /// <summary>
        /// Collects proargnames from every pg_proc row whose name matches, so overloads sharing a
        /// name add their names one after another in row order, duplicates included; an unknown
        /// function, or one with no named arguments, gives an empty list.
        /// </summary>
        public List<string> GetFunctionParameters(string functionName)
        {
            List<string> parameters = new List<string>();
            string query = @"
            SELECT 
                proargnames
            FROM pg_catalog.pg_proc
            WHERE proname = @FunctionName
            AND proargnames IS NOT NULL;";

            // If the named connection string entry is missing, the indexer returns null and
            // reading ConnectionString throws.
            string connectionString = ConfigurationManager.ConnectionStrings["PostgreSQLEQQueryEntities"].ConnectionString;
            using (var conn = new Npgsql.NpgsqlConnection(connectionString))
            {
                conn.Open();
                using (var command = new Npgsql.NpgsqlCommand(query, conn))
                {
                    // The name is bound as a parameter and compared exactly, so it must match the
                    // stored catalog name, including case.
                    command.Parameters.AddWithValue("@FunctionName", functionName);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // proargnames is a text[] column, so it is read directly as a string
                            // array.
                            string[] paramNames = reader.GetFieldValue<string[]>(reader.GetOrdinal("proargnames"));
                            if (paramNames != null)
                            {
                                foreach (string paramName in paramNames)
                                {
                                    parameters.Add(paramName);
                                }
                            }
                        }
                    }
                }
            }
            return parameters;
        }

        /// <summary>
        /// Example: "VARCHAR(255)" with "abc" normalizes to "varchar" and gives Text with "abc";
        /// "integer[]" with "{1, 2}" gives Integer|Array with int[] {1, 2}; "smallint" with "70000"
        /// throws OverflowException from Convert.
        /// </summary>
        public Dictionary<string, object> GetNpgsqlDbTypeAndValue(string dataType, string value)
        {
            var result = new Dictionary<string, object>();
            bool isArray = false;

            // A null dataType throws NullReferenceException here, before NormalizeDataType can
            // raise its ArgumentNullException.
            string normalizedType = dataType.ToLower();

            normalizedType = NormalizeDataType(normalizedType, out isArray);

            bool isEmptyValue = String.IsNullOrEmpty(value);
            // Handle array types
            if (isArray)
            {
                Dictionary<string, object> arrayResult = HandleArrayParameter(normalizedType, value);
                // An empty value would already yield an empty array; this turns it into null to
                // match the scalar cases. A whitespace-only value is not caught here and stays an
                // empty array.
                if (isEmptyValue)
                {
                    arrayResult["Value"] = null;
                }
                return arrayResult;
            }

            // Handle single value types
            switch (normalizedType)
            {
                // Numeric types
                case "smallint":
                    result["NpgsqlDbType"] = NpgsqlDbType.Smallint;
                    // Integer and boolean conversions use the current culture, while real, double
                    // and numeric below use InvariantCulture, so "1.5" always parses with a dot.
                    result["Value"] = isEmptyValue ? null : (object)Convert.ToInt16(value);
                    break;

                case "integer":
                    result["NpgsqlDbType"] = NpgsqlDbType.Integer;
                    result["Value"] = isEmptyValue ? null : (object)Convert.ToInt32(value);
                    break;

                case "bigint":
                    result["NpgsqlDbType"] = NpgsqlDbType.Bigint;
                    result["Value"] = isEmptyValue ? null : (object)Convert.ToInt64(value);
                    break;

                case "real":
                    result["NpgsqlDbType"] = NpgsqlDbType.Real;
                    result["Value"] = isEmptyValue ? null : (object)Convert.ToSingle(value, CultureInfo.InvariantCulture);
                    break;

                case "double precision":
                    result["NpgsqlDbType"] = NpgsqlDbType.Double;
                    result["Value"] = isEmptyValue ? null : (object)Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    break;

                case "numeric":
                    result["NpgsqlDbType"] = NpgsqlDbType.Numeric;
                    result["Value"] = isEmptyValue ? null : (object)Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                    break;

                // Boolean type
                case "boolean":
                    result["NpgsqlDbType"] = NpgsqlDbType.Boolean;
                    // Convert.ToBoolean accepts only "true" or "false" in any case; inputs such as
                    // "1" or "t" throw FormatException.
                    result["Value"] = isEmptyValue ? null : (object)Convert.ToBoolean(value);
                    break;

                // Character types
                case "character varying":
                // Every character type maps to Text, so a declared length such as varchar(255) is
                // not carried into the parameter.
                case "character":
                case "text":
                case "varchar":
                    result["NpgsqlDbType"] = NpgsqlDbType.Text;
                    result["Value"] = isEmptyValue ? null : value;
                    break;

                case "uuid":
                    result["NpgsqlDbType"] = NpgsqlDbType.Uuid;
                    // Guid.Parse throws FormatException on a malformed value.
                    result["Value"] = string.IsNullOrEmpty(value) ? null : (object)Guid.Parse(value);
                    break;

                // Date/Time types
                case "date":
                    result["NpgsqlDbType"] = NpgsqlDbType.Date;
                    // Parsed with the current culture; any time part is dropped.
                    result["Value"] = isEmptyValue ? null : (object)Convert.ToDateTime(value).Date;
                    break;

                case "time without time zone":
                case "time":
                    result["NpgsqlDbType"] = NpgsqlDbType.Time;
                    // Only the TimeSpan is kept, so "14:30" parses on today's date and yields
                    // 14:30:00.
                    result["Value"] = isEmptyValue ? null : (object)Convert.ToDateTime(value).TimeOfDay;
                    break;

                case "time with time zone":
                case "timetz":
                    result["NpgsqlDbType"] = NpgsqlDbType.TimeTZ;
                    // Unlike plain time, the full DateTime is passed, date part included.
                    result["Value"] = isEmptyValue ? null : (object)Convert.ToDateTime(value);
                    break;

                case "timestamp without time zone":
                case "timestamp":
                    result["NpgsqlDbType"] = NpgsqlDbType.Timestamp;
                    result["Value"] = isEmptyValue ? null : (object)Convert.ToDateTime(value);
                    break;

                case "timestamp with time zone":
                case "timestamptz":
                    result["NpgsqlDbType"] = NpgsqlDbType.TimestampTZ;
                    result["Value"] = isEmptyValue ? null : (object)Convert.ToDateTime(value);
                    break;

                // Default fallback
                default:
                    // Types with no case here, such as json or interval, are passed as plain text
                    // strings.
                    result["NpgsqlDbType"] = NpgsqlDbType.Text;
                    result["Value"] = isEmptyValue ? null : value;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Each element is converted like its scalar counterpart, and the element type is combined
        /// with the Array flag. Uuid, date and time element types have no case here and fall to
        /// Text|Array with the raw strings.
        /// </summary>
        private Dictionary<string, object> HandleArrayParameter(string normalizedType, string value)
        {
            var result = new Dictionary<string, object>();
            List<string> arrayValue = ParseArrayValue(value);

            // Map array element type to NpgsqlDbType
            switch (normalizedType)
            {
                case "smallint":
                    result["NpgsqlDbType"] = NpgsqlDbType.Smallint | NpgsqlDbType.Array;
                    result["Value"] = arrayValue.Select(v => Convert.ToInt16(v)).ToArray();
                    break;

                case "integer":
                    result["NpgsqlDbType"] = NpgsqlDbType.Integer | NpgsqlDbType.Array;
                    result["Value"] = arrayValue.Select(v => Convert.ToInt32(v)).ToArray();
                    break;

                case "bigint":
                    result["NpgsqlDbType"] = NpgsqlDbType.Bigint | NpgsqlDbType.Array;
                    result["Value"] = arrayValue.Select(v => Convert.ToInt64(v)).ToArray();
                    break;

                case "real":
                    result["NpgsqlDbType"] = NpgsqlDbType.Real | NpgsqlDbType.Array;
                    result["Value"] = arrayValue.Select(v => Convert.ToSingle(v, CultureInfo.InvariantCulture)).ToArray();
                    break;

                case "double precision":
                    result["NpgsqlDbType"] = NpgsqlDbType.Double | NpgsqlDbType.Array;
                    result["Value"] = arrayValue.Select(v => Convert.ToDouble(v, CultureInfo.InvariantCulture)).ToArray();
                    break;

                case "numeric":
                    result["NpgsqlDbType"] = NpgsqlDbType.Numeric | NpgsqlDbType.Array;
                    result["Value"] = arrayValue.Select(v => Convert.ToDecimal(v, CultureInfo.InvariantCulture)).ToArray();
                    break;

                case "boolean":
                    result["NpgsqlDbType"] = NpgsqlDbType.Boolean | NpgsqlDbType.Array;
                    result["Value"] = arrayValue.Select(v => Convert.ToBoolean(v)).ToArray();
                    break;

                case "character varying":
                case "character":
                case "text":
                case "varchar":
                    result["NpgsqlDbType"] = NpgsqlDbType.Text | NpgsqlDbType.Array;
                    result["Value"] = arrayValue.ToArray();
                    break;

                default:
                    result["NpgsqlDbType"] = NpgsqlDbType.Text | NpgsqlDbType.Array;
                    result["Value"] = arrayValue.ToArray();
                    break;
            }

            return result;
        }

        /// <summary>
        /// Example: "{1, 'a', \"b\",,}" loses its braces, splits on commas and yields
        /// ["1","a","b"]. Commas inside quotes are not protected, so "{\"a,b\"}" becomes ["a","b"].
        /// </summary>
        private List<string> ParseArrayValue(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return new List<string>();

            value = value.Trim();

            // Remove [] or {} wrappers
            if ((value.StartsWith("[") && value.EndsWith("]")) || (value.StartsWith("{") && value.EndsWith("}")))
            {
                // Only one outer pair is removed, so nested array text is not unwrapped further.
                value = value.Substring(1, value.Length - 2);
            }

            // Split by comma and clean up whitespace
            return value.Split(',')
                       .Select(v => v.Trim().Trim('"', '\''))
                       .Where(v => !string.IsNullOrWhiteSpace(v))
                       .ToList();
        }

        /// <summary>
        /// Example: " Character Varying(50)[] " becomes "character varying(50)[]", sets isArray,
        /// then becomes "character varying". Only one trailing "[]" is stripped, so "integer[][]"
        /// stays "integer[]", which matches no case and falls back to Text.
        /// </summary>
        private string NormalizeDataType(string dataType, out bool isArray)
        {
            // Whitespace-only names are rejected too, not just null.
            if (string.IsNullOrWhiteSpace(dataType))
                throw new ArgumentNullException(nameof(dataType));

            string normalized = dataType.Trim().ToLower();

            // Ekstrak informasi array
            isArray = normalized.EndsWith("[]");
            if (isArray)
                normalized = normalized.Substring(0, normalized.Length - 2).Trim();

            // Hapus panjang tipe (misal varchar(255) → varchar)
            normalized = Regex.Replace(normalized, @"\s*\(.*?\)", "").Trim();

            return normalized;
        }
    }
}
