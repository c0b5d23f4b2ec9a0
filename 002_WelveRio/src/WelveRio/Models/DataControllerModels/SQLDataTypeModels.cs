/*
 * Defines a paged list of SQL data types, each with a name, category, Excel flag and id. The page
 * figures sit beside Data.
 */
using System.Collections.Generic;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class SQLDataTypeViewModels
    {

    }

    public class GetSQLDataTypesViewModel
    {
        public int TotalItems { get; set; }
        public int ItemPerPage { get; set; }
        public int CurrentPage { get; set; }
        /// <summary>
        /// Not set here, so Data stays null until a caller assigns it.
        /// </summary>
        public List<GetSQLDataTypeViewModel> Data { get; set; }
    }
    public class GetSQLDataTypeViewModel
    {
        public string DataType { get; set; }
        public string Category { get; set; }
        public bool ExcelOK { get; set; }
        public int DataTypeId { get; set; }
    }
}
