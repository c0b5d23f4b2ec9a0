/*
 * Describes a join between two tables of a view, and a batch of column pairs with their data
 * types. A join names each side by nullable table and column ids, aliases, table and column names
 * and clause text, and adds its join type and an ON clause string.
 * DefineClauseDataTypeColumnsBindingModel groups the left and right column and data type pairs in
 * Items, together with the DatabaseId they belong to.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class ViewJoinColumnBindingModels
    {
    }
    public class ViewJoinColumnBindingModel
    {
        public int SQLViewJoinColumnId { get; set; }
        
        public string CreatedBy { get; set; }
        public DateTime DateCreated { get; set; }

        public string ChangedBy { get; set; }
        public DateTime DateLastChanged { get; set; }
        /// <summary>
        /// Nullable, so either side can be left unset; the same holds for the two column ids.
        /// </summary>
        public int? LeftViewTableId { get; set; }

        public int? RightViewTableId { get; set; }

        public int SQLViewId { get; set; }

        /// <summary>
        /// JoinTypeId and the JoinType text are both carried; nothing here keeps them in step.
        /// </summary>
        public int JoinTypeId { get; set; }

        public string JoinType { get; set; }

        public int? LeftTableColumnId { get; set; }

        public int? RightTableColumnId { get; set; }

        public string LeftJoinClause { get; set; }

        public string RightJoinClause { get; set; }
        public string LeftTableAlias { get; set; }
        public string RightTableAlias { get; set; }
        public string LeftTableName { get; set; }
        public string RightTableName { get; set; }
        public string LeftColumnName { get; set; }
        public string RightColumnName { get; set; }
        public string OnClause { get; set; }

    }

    public class DefineClauseDataTypeColumnBindingModel
    {
        public string LeftColumnName { get; set; }
        public string LeftDataType { get; set; }
        public string RightColumnName { get; set; }
        public string RightDataType { get; set; }

    }
    public class DefineClauseDataTypeColumnsBindingModel
    {
        /// <summary>
        /// Not set here, so Items is null until assigned.
        /// </summary>
        public List<DefineClauseDataTypeColumnBindingModel> Items { get; set; }

        public int DatabaseId { get; set; }
    }
}
