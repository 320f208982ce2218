/*
 * Checks that the shipped CacheGlobal.json loads with its connection and session. It then checks
 * that InitAsync returns false once the file holds an empty connection list.
 */
using com.galnotia.sw.client.proxy.standard.system;
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

public class CacheGlobalTests
{
    [Fact]
    public async Task LoadsShippedSettingsAndRefusesAnEmptyConnectionList()
    {
        var Settings = await CacheGlobal.GetAsync();
        Assert.Equal("server=http://127.0.0.1:5080", Settings.ClientConnection);
        Assert.Equal(Guid.Parse("5f0c7a52-3d1e-4b8a-9c6d-2e7f1a4b8c90"), Settings.Session);

        var FilePath = Path.Combine(AppContext.BaseDirectory, "CacheGlobal.json");
        var Shipped = File.ReadAllText(FilePath);
        try
        {
            // The finally block writes the shipped text back, so later runs and tests read the
            // original settings.
            File.WriteAllText(FilePath, "{ \"ClientConnection\": \"server=http://127.0.0.1:5080\", \"ClientConnections\": [] }");
            Assert.False(await CacheGlobal.InitAsync());
        }
        finally { File.WriteAllText(FilePath, Shipped); }
    }
}
