/*
 * Lists a SQL data type by name, with a Category and an ExcelOK flag, under the int key
 * DataTypeId. It reaches its condition-type pairings through tqqconditiondatatype rows.
 */
namespace WelveRio.Models.ModelContexts.MySQLContext
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [System.ComponentModel.DataAnnotations.Schema.Table("tqqsqldatatype")]
    public class tqqsqldatatype
    {
        public tqqsqldatatype()
        {
            this.tqqconditiondatatypes = new HashSet<tqqconditiondatatype>();
        }
    
        public string DataType { get; set; }
        public string Category { get; set; }
        public bool ExcelOK { get; set; }
        /// <summary>
        /// The key sits after the other properties; declaration order does not change which
        /// property is the key.
        /// </summary>
        [Key]
        public int DataTypeId { get; set; }
    
        public virtual ICollection<tqqconditiondatatype> tqqconditiondatatypes { get; set; }
    }
}
