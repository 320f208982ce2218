/*
 * Reads the stored settings, then runs one pass of record calls for the settings' session through
 * the Directory proxy. It adds two records, lists them, finds one by SQL filter text and one by a
 * LINQ lambda, renames one, removes the other and lists again. A missing settings file or a failed
 * add ends the run with exit code 1 before anything else runs.
 */
using com.galnotia.sw.client.proxy.standard.system;
using com.galnotia.sw.model.core.data;
using System;
using System.Linq;
using Directory = com.galnotia.sw.client.proxy.standard.local.morpheus.Directory;
using Record = com.galnotia.sw.model.local.morpheus.Directory;

// Loads the settings beside the program, then adds, finds, updates and removes directories
// through the Directory proxy.
var Settings = await CacheGlobal.GetAsync();
if (Settings == null)
{
    Console.WriteLine("The settings (CacheGlobal.json) could not be loaded.");
    return 1;
}

var Proxy = new Directory(Settings.ClientConnection);
var Session = Settings.Session;
// Ids are set here, so the later LINQ lookup and the removals can address the records without
// reading them back.
var Docs = new Record() { Id = Guid.NewGuid(), Name = "docs" };
var Music = new Record() { Id = Guid.NewGuid(), Name = "music" };

if (!await Proxy.AddRangeAsync(Session, new[] { Docs, Music }))
{
    Console.WriteLine($"The back end at {Settings.ClientConnection} does not answer.");
    return 1;
}
Console.WriteLine($"Added: {Docs.Name}, {Music.Name}");

var All = await Proxy.GetAllAsync(Session);
Console.WriteLine($"Listed {All.Count}: {String.Join(", ", All.Select(Entity => Entity.Name))}");

// Type is left at its default, SQL.
var BySql = await Proxy.GetOneAsync(Session, new Expression() { ExpressionString = "Name = 'docs'" });
Console.WriteLine($"Found by SQL: {BySql?.Name}");

var ByLinq = await Proxy.GetOneAsync(Session, Entity => Entity.Id == Music.Id);
Console.WriteLine($"Found by LINQ: {ByLinq?.Name}");

Docs.Name = "papers";
Console.WriteLine($"Updated docs to {Docs.Name}: {await Proxy.UpdateAsync(Session, Docs)}");

Console.WriteLine($"Removed {Music.Name}: {await Proxy.RemoveByIdAsync(Session, Music.Id)}");

All = await Proxy.GetAllAsync(Session);
Console.WriteLine($"Listed {All.Count}: {String.Join(", ", All.Select(Entity => Entity.Name))}");

// Leaves the session as it was found, so a second run prints the same.
await Proxy.RemoveByIdAsync(Session, Docs.Id);
return 0;
