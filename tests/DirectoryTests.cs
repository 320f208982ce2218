/*
 * Each test adds its own records and checks them through the proxy's calls, relying on the back
 * end to keep one store per session and record path. The store keeps insertion order and updates
 * replace records in place, so joined name lists such as docs,music check both content and order.
 * The last test posts raw JSON and multipart files to full URLs built from the server address, the
 * session and AppUrl.
 */
using com.galnotia.sw.model.core.data;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using Directory = com.galnotia.sw.client.proxy.standard.local.morpheus.Directory;
using Record = com.galnotia.sw.model.local.morpheus.Directory;

/// <summary>
/// Each record job through the real Directory proxy against the back-end stand-in, a fresh
/// session per test.
/// </summary>
public class DirectoryTests
{
    /// <summary>
    /// Port 0 lets the system pick a free port, and App.Urls gives the address actually bound once
    /// StartAsync has finished. Lazy makes every test await the same started app.
    /// </summary>
    private static readonly Lazy<Task<String>> ServerUrl = new Lazy<Task<String>>(async () =>
    {
        var App = Backend.Create(new[] { "--urls", "http://127.0.0.1:0" });
        await App.StartAsync();
        return App.Urls.First();
    });

    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a new session.
    /// </summary>
    private readonly Guid Session = Guid.NewGuid();

    private static async Task<Directory> ProxyAsync() => new Directory($"server={await ServerUrl.Value}");

    private static Record Make(String Name) => new Record() { Id = Guid.NewGuid(), Name = Name };

    private async Task<String> NamesAsync(Directory Proxy) => String.Join(",", (await Proxy.GetAllAsync(Session)).Select(Entity => Entity.Name));

    [Fact]
    public async Task ReadsAllAndById()
    {
        var Proxy = await ProxyAsync();
        var Docs = Make("docs");
        Assert.True(await Proxy.AddRangeAsync(Session, new[] { Docs, Make("music") }));

        Assert.Equal("docs,music", await NamesAsync(Proxy));
        Assert.Equal("docs", (await Proxy.GetByIdAsync(Session, Docs.Id)).Name);
        // An id that is not stored is answered with 404, which reaches the caller as null.
        Assert.Null(await Proxy.GetByIdAsync(Session, Guid.NewGuid()));
    }

    [Fact]
    public async Task FindsBySql()
    {
        var Proxy = await ProxyAsync();
        var Docs = Make("docs");
        Assert.True(await Proxy.AddRangeAsync(Session, new[] { Docs, Make("music") }));

        // No Type is set, so the back end runs the text as a DataTable.Select filter.
        Assert.Equal(Docs.Id, (await Proxy.GetAsync(Session, new Expression() { ExpressionString = "Name = 'docs'" })).Single().Id);
        Assert.Equal("music", (await Proxy.GetOneAsync(Session, new Expression() { ExpressionString = "Name LIKE 'mu%'" })).Name);
        var Rows = (JArray)await Proxy.GetQueryAsync(Session, new Expression() { ExpressionString = "Name <> 'music'" });
        Assert.Equal("docs", (String)Rows.Single()["Name"]);
        Assert.Null(await Proxy.GetAsync(Session, new Expression() { ExpressionString = " " }));
        // DataTable.Select rejects "Name =", so the back end answers 400 and the caller gets null.
        Assert.Null(await Proxy.GetAsync(Session, new Expression() { ExpressionString = "Name =" }));
        Assert.Null(await Proxy.GetQueryAsync(Session, new Expression() { ExpressionString = "Name =" }));
    }

    [Fact]
    public async Task FindsByLinq()
    {
        var Proxy = await ProxyAsync();
        var Mail = Make("mail \"box\"");
        Assert.True(await Proxy.AddRangeAsync(Session, new[] { Make("docs"), Make("music"), Make("media"), Mail }));

        var Prefix = "m";
        // Prefix and Guid.Empty are evaluated into literals. In store order the matches are music
        // and media, because Mail is excluded by its Id. Page 1 of size 1 skips one match and
        // takes one, leaving media.
        var Page = await Proxy.GetAsync(Session, Entity => Entity.Name.StartsWith(Prefix) && Entity.Id != Mail.Id && Entity.Id != Guid.Empty, 1, 1);
        Assert.Equal("media", Page.Single().Name);
        // The name holds quotation marks, so it must survive escaping to match.
        Assert.Equal(Mail.Id, (await Proxy.GetOneAsync(Session, Entity => Entity.Name == Mail.Name)).Id);
        // Only docs has no m, and no name is null.
        var Rows = (JArray)await Proxy.GetQueryAsync(Session, Entity => !(Entity.Name.Contains("m") || Entity.Name == null));
        Assert.Equal("docs", (String)Rows.Single()["Name"]);
    }

    [Fact]
    public async Task AddsOnceById()
    {
        var Proxy = await ProxyAsync();
        var Docs = Make("docs");
        Assert.True(await Proxy.AddAsync(Session, Docs));
        // The record without an Id gets a new one from the back end, as the last assertion checks.
        Assert.True(await Proxy.AddRangeAsync(Session, new[] { Make("music"), new Record() { Name = "media" } }));

        Assert.False(await Proxy.AddAsync(Session, Docs));
        // The whole batch is refused because Docs is taken, so mail is not stored either.
        Assert.False(await Proxy.AddRangeAsync(Session, new[] { Make("mail"), Docs }));
        Assert.Equal("docs,music,media", await NamesAsync(Proxy));
        Assert.DoesNotContain(Guid.Empty, (await Proxy.GetAllAsync(Session)).Select(Entity => Entity.Id));
    }

    [Fact]
    public async Task UpdatesStoredRecordsOnly()
    {
        var Proxy = await ProxyAsync();
        var Docs = Make("docs");
        var Music = Make("music");
        Assert.True(await Proxy.AddRangeAsync(Session, new[] { Docs, Music }));

        Docs.Name = "papers";
        Music.Name = "songs";
        Assert.True(await Proxy.UpdateAsync(Session, Docs));
        Assert.True(await Proxy.UpdateRangeAsync(Session, new[] { Music }));
        Assert.False(await Proxy.UpdateAsync(Session, Make("mail")));
        // One unknown Id makes the back end change nothing, so Docs keeps papers rather than lost.
        Assert.False(await Proxy.UpdateRangeAsync(Session, new[] { new Record() { Id = Docs.Id, Name = "lost" }, Make("mail") }));
        Assert.Equal("papers,songs", await NamesAsync(Proxy));
    }

    [Fact]
    public async Task RemovesEachWay()
    {
        var Proxy = await ProxyAsync();
        var Records = new[] { "a", "b", "c", "d", "e", "f" }.Select(Make).ToList();
        Assert.True(await Proxy.AddRangeAsync(Session, Records));

        Assert.True(await Proxy.RemoveAsync(Session, new Expression() { ExpressionString = "Name = 'a'" }));
        var Name = "b";
        Assert.True(await Proxy.RemoveAsync(Session, Entity => Entity.Name == Name));
        Assert.True(await Proxy.RemoveByIdAsync(Session, Records[2].Id));
        // The second removal finds no record and is answered with 404.
        Assert.False(await Proxy.RemoveByIdAsync(Session, Records[2].Id));
        Assert.True(await Proxy.RemoveRangeAsync(Session, new[] { Records[3] }));
        // A null Expression gives false, leaving e and f.
        Assert.False(await Proxy.RemoveAsync(Session, (Expression)null));
        Assert.Equal("e,f", await NamesAsync(Proxy));

        Assert.True(await Proxy.RemoveAllAsync(Session));
        Assert.Empty(await Proxy.GetAllAsync(Session));
    }

    [Fact]
    public async Task PostsRawJsonAndFiles()
    {
        var Proxy = await ProxyAsync();
        Assert.True(await Proxy.AddRangeAsync(Session, new[] { Make("docs"), Make("music") }));
        var Url = $"{await ServerUrl.Value}/{Session}/{Proxy.AppUrl}";

        var Found = await Proxy.DoHttpPostSimpleAsync<List<Record>>($"{Url}/get", "{ \"ExpressionString\": \"Name = 'music'\" }");
        Assert.Equal("music", Found.Single().Name);

        // The back end answers with the FileName part, the byte count of the File part and the
        // Meta part parsed as JSON.
        var Answer = await Proxy.DoHttpPostFileAsync<JObject>($"{Url}/upload", new Byte[] { 1, 2, 3 }, "a.bin", new { Tag = "x" }, "Meta");
        Assert.Equal("a.bin", (String)Answer["FileName"]);
        Assert.Equal(3, (int)Answer["Length"]);
        Assert.Equal("x", (String)Answer["Meta"]["Tag"]);
        Assert.True(await Proxy.DoHttpPostFileBooleanAsync($"{Url}/upload", new Byte[] { 1 }, "a.bin"));

        // An empty file yields null from the typed post and false from the Boolean one.
        Assert.Null(await Proxy.DoHttpPostFileAsync<JObject>($"{Url}/upload", new Byte[0], "a.bin"));
        Assert.False(await Proxy.DoHttpPostFileBooleanAsync($"{Url}/upload", new Byte[0], "a.bin"));
    }
}
