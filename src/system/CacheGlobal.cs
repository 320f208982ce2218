/*
 * Loads the client configuration of type ClientCacheGlobal through Entity.Read and keeps a copy in
 * the shared Cache.Keys store. InitAsync does the load and store on a thread-pool thread and
 * returns false rather than throwing; GetAsync reads the stored copy and calls InitAsync again
 * when it is missing or has no connections. BaseProxy's constructor calls InitAsync before any URL
 * is built.
 */
using com.galnotia.sw.core.system;
using System;
using System.Threading.Tasks;
using ClientCacheGlobal = com.galnotia.sw.model.client.system.CacheGlobal;
using Entity = com.galnotia.sw.core.system.io.Entity;

namespace com.galnotia.sw.client.proxy.standard.system
{
    public class CacheGlobal
    {
        public static async Task<Boolean> InitAsync()
        {
            return await Task.Run(() =>
            {
                try
                {
                    var Configuration = Entity.Read<ClientCacheGlobal>("", "", "");

                    // A configuration with no ClientConnections counts as a failed load; the throw
                    // is caught below and becomes false.
                    if (Configuration == null || Configuration.ClientConnections == null || Configuration.ClientConnections.Count < 1)
                        throw new Exception("The CacheGlobal config could not be loaded");

                    Cache.Keys.Add(new ClientCacheGlobal()
                    {
                        ClientConnection = Configuration.ClientConnection,
                        ClientConnections = Configuration.ClientConnections,
                        Session = Configuration.Session
                    });

                    return true;
                }
                catch (Exception) { return false; }
            });
        }

        public static async Task<ClientCacheGlobal> GetAsync()
        {
            return await Task.Run(async () =>
            {
                try
                {
                    var ClientCacheGlobal = Cache.Keys.Get<ClientCacheGlobal>();

                    // A cache miss or an entry with an empty connection list triggers a reload,
                    // then a second lookup; a failed reload yields null.
                    if (ClientCacheGlobal == null || ClientCacheGlobal.ClientConnections == null || ClientCacheGlobal.ClientConnections.Count < 1)
                    {
                        var Result = await InitAsync();

                        if (!Result)
                            throw new Exception("The CacheGlobal could not be loaded");

                        ClientCacheGlobal = Cache.Keys.Get<ClientCacheGlobal>();
                    }

                    return ClientCacheGlobal;
                }
                catch (Exception) { return null; }
            });
        }
    }
}
