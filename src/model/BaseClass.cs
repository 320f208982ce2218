using System;

namespace com.galnotia.sw.model
{
    /// <summary>
    /// Base of every record; the Id addresses it in the back end.
    /// </summary>
    public class BaseClass
    {
        public Guid Id { get; set; }
    }
}
