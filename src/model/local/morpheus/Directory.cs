using System;

namespace com.galnotia.sw.model.local.morpheus
{
    /// <summary>
    /// The record behind the Directory proxy.
    /// </summary>
    public class Directory : BaseClass
    {
        public String Name { get; set; }
    }
}
