// Stand-in for Microsoft.Web.Administration.ApplicationPool and ApplicationPoolCollection.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Web.Administration
{
    public class ApplicationPool
    {
        internal ApplicationPool(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string ManagedRuntimeVersion { get; set; }
        public bool Enable32BitAppOnWin64 { get; set; }
    }

    public class ApplicationPoolCollection : IEnumerable<ApplicationPool>
    {
        private readonly List<ApplicationPool> _pools = new List<ApplicationPool>();

        public int Count => _pools.Count;

        public ApplicationPool this[int index] => _pools[index];

        public ApplicationPool this[string name] =>
            _pools.FirstOrDefault(p => string.Equals(p.Name, name, System.StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// A duplicate name adds a second pool here, while Microsoft.Web.Administration rejects a
        /// duplicate entry.
        /// </summary>
        public ApplicationPool Add(string name)
        {
            var pool = new ApplicationPool(name);
            _pools.Add(pool);
            return pool;
        }

        public void Remove(ApplicationPool pool)
        {
            _pools.Remove(pool);
        }

        public IEnumerator<ApplicationPool> GetEnumerator() => _pools.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
