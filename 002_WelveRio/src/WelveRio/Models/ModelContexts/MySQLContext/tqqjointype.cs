/*
 * Names a join type by an int key and a description. It collects the tqqsqlviewjoincolumn rows
 * that use it in a collection the constructor starts empty.
 */
namespace WelveRio.Models.ModelContexts.MySQLContext
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [System.ComponentModel.DataAnnotations.Schema.Table("tqqjointype")]
    public class tqqjointype
    {
        public tqqjointype()
        {
            this.tqqsqlviewjoincolumns = new HashSet<tqqsqlviewjoincolumn>();
        }
    
        [Key]
        public int JoinTypeId { get; set; }
        public string JoinTypeDescription { get; set; }
    
        public virtual ICollection<tqqsqlviewjoincolumn> tqqsqlviewjoincolumns { get; set; }
    }
}
