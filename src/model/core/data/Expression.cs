using System;

namespace com.galnotia.sw.model.core.data
{
    /// <summary>
    /// A filter sent to the back end: SQL filter text or serialized LINQ, with optional paging.
    /// </summary>
    public class Expression
    {
        public String ExpressionString { get; set; }
        public ExpressionType Type { get; set; }
        public int Page { get; set; }
        public int PageSize { get; set; }
    }
}
