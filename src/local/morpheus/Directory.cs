/*
 * Binds the generic proxy to the model Directory type and the "sw/local/morpheus/directory" route
 * segment used in every request URL.
 */
using System;

namespace com.galnotia.sw.client.proxy.standard.local.morpheus
{
    public class Directory : BaseProxy<com.galnotia.sw.model.local.morpheus.Directory>
    {
        public Directory(String ConnectionString) : base(ConnectionString) { }

        public override String AppUrl => "sw/local/morpheus/directory";
    }
}
