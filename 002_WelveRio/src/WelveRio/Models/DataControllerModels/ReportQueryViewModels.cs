/*
 * Request and result shapes for running a named query. ExecuteQueryBindingModel passes each
 * parameter as a string value with an optional data type. ChartDataResult returns rows as untyped
 * objects together with row-size, next-index and continuation-code fields.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class QueryParameter
    {
        public string ParameterName { get; set; }
        public string Value { get; set; }
        public string DataType { get; set; } // Optional
    }


    public class ExecuteQueryBindingModel
    {
        public string QueryName { get; set; }
        public List<QueryParameter> Parameters { get; set; }
    }
    public class ChartDataResult
    {
        public int TotalItems { get; set; }
        public int RowSize { get; set; }
        public int NextRowIndex { get; set; }
        public string QueryMoreCode { get; set; }
        public List<Object> Items { get; set; }
    }

}
