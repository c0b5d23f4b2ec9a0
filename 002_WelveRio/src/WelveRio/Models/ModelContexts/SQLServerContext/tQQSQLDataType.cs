/*
 * Maps a SQL data type name in dbo.tQQSQLDataType with a category and an ExcelOK flag, keyed by
 * DataTypeId, and lists its pairings with condition types.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    [Table("tQQSQLDataType", Schema = "dbo")]
    public partial class tQQSQLDataType
    {
        public tQQSQLDataType()
        {
            this.tQQConditionDataTypes = new HashSet<tQQConditionDataType>();
        }

        public string DataType { get; set; }
        public string Category { get; set; }
        public bool ExcelOK { get; set; }
        /// <summary>
        /// The key is declared after the other columns; the attribute, not the position, makes it
        /// the key.
        /// </summary>
        [Key]
        public int DataTypeId { get; set; }

        public virtual ICollection<tQQConditionDataType> tQQConditionDataTypes { get; set; }
    }
}
