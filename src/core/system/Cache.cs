using System;
using System.Collections.Generic;
using System.Linq;

namespace com.galnotia.sw.core.system
{
    /// <summary>
    /// Process-wide store of objects, looked up by type.
    /// </summary>
    public class Cache
    {
        #region Fields
        private readonly List<Object> Entries = new List<Object>();
        #endregion

        #region Properties
        public static Cache Keys { get; } = new Cache();
        #endregion

        public void Add(Object Entry)
        {
            lock (Entries)
                Entries.Add(Entry);
        }

        /// <summary>
        /// The first stored entry of type T, or null.
        /// </summary>
        public T Get<T>() where T : class
        {
            lock (Entries)
                return Entries.OfType<T>().FirstOrDefault();
        }
    }
}
