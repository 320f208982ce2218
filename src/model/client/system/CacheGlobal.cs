using System;
using System.Collections.Generic;

namespace com.galnotia.sw.model.client.system
{
    /// <summary>
    /// The stored client settings: the connection to use, the known ones and the session id.
    /// </summary>
    public class CacheGlobal
    {
        public String ClientConnection { get; set; }
        public List<String> ClientConnections { get; set; }
        public Guid Session { get; set; }
    }
}
