/*
 * Request shapes for paging, sorting and filtering, plus a request that carries only a database
 * id. QueryModel holds both a single Order and a MultipleOrders list. Filters carry the field
 * name, value and comparison as free strings.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class CommonModels
    {
    }

    public class QueryModel
    {
        /// <summary>
        /// Defaults make an unconfigured request ask for page 1 with 10 items and give it empty,
        /// non-null filter and order lists. Order stays null.
        /// </summary>
        public QueryModel()
        {
            Filters = new List<FilterModel>();
            MultipleOrders = new List<OrderModel>();
            Page = 1;
            Count = 10;
        }
        public bool GetAll { get; set; }

        public int Page { get; set; }
        public int Count { get; set; }
        public List<OrderModel> MultipleOrders { get; set; }
        public OrderModel Order { get; set; }
        public List<FilterModel> Filters { get; set; } 
    }
    public class OrderModel
    {
        public string FieldName { get; set; }
        public string Type { get; set; }
    }

    public class FilterModel
    {
        public string FieldName { get; set; }
        public string FilterValue { get; set; }
        public string Comparision { get; set; }
    }

    public class MultipleOrders
    {
        public List<OrderModel> Items { get; set; }
    }
    public class CommonEQQRequestModel 
    {
        public int DatabaseId { get; set; } 
    }
}
