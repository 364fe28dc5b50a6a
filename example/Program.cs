/*
 * Migrates the database to the latest version, then saves one version manager carrying the REASON
 * argument and an empty user id, together with one pair per KEY=VALUE argument, and prints the ids
 * the save assigned. It then reads back the newest pair of each given key with its previous
 * version, so a second run with the same key shows the earlier value as previous.
 */
using System;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Text;
using Sellerix.Storage.DAL;
using Sellerix.Storage.DAL.Migrations;
using Sellerix.Storage.DAL.Services;

var pairs = args.Skip(1).Select(a => a.Split('=', 2)).ToList();
// With no arguments at all, pairs is empty too, so args[0] below is always present once this check
// passes.
if (pairs.Count == 0 || pairs.Any(p => p.Length != 2 || !long.TryParse(p[0], out _)))
{
    Console.Error.WriteLine("usage: dotnet run --project example -- REASON KEY=VALUE...  (KEY a whole number)");
    return 1;
}

new DbMigrator(new Configuration()).Update();

using (var context = new TrackedStorageContext())
{
    var manager = StorageVersionManagerService.Create(context, Guid.Empty, args[0]);
    foreach (var pair in pairs)
        StoragePairService.Create(context, long.Parse(pair[0]), Encoding.UTF8.GetBytes(pair[1]), manager);
    context.SaveChanges();

    var saved = context.AddedStorageVersionManager;
    Console.WriteLine($"saved version {saved.Id}, created {saved.Created}, reason '{saved.Reason}'");
    foreach (var pair in context.AddedStoragePairs)
        Console.WriteLine($"  key {pair.Key} at version {pair.Version}");

    foreach (var newest in StoragePairService.List(context, pairs.Select(p => long.Parse(p[0]))))
    {
        var previous = StoragePairService.GetPreviousVersion(context, newest);
        Console.WriteLine($"key {newest.Key}: '{Encoding.UTF8.GetString(newest.Value)}' (version {newest.Version}), previous: " +
                          (previous == null ? "none" : $"'{Encoding.UTF8.GetString(previous.Value)}' (version {previous.Version})"));
    }
}
return 0;
