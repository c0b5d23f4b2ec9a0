/*
 * Carries a list of name/value items for application pools, together with one IIS ApplicationPool
 * held as the default.
 */
using Microsoft.Web.Administration;
using System.Collections.Generic;

namespace ValraRia.Model
{
    public class GetItemsApplicationPoolModel
    {
        public GetItemsApplicationPoolModel()
        {
            // Starts with an empty list, so callers can add items without first checking for null.
            applicationPools = new List<Item>();
        }
        public List<Item> applicationPools { set; get; }
        public ApplicationPool defaultApplicationPool { set; get; }
    }
}
