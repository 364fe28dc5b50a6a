/*
 * Integration tests that bring the database to the latest migration in each test's constructor,
 * save version managers and pairs through TrackedStorageContext, and read them back through the
 * service classes in a fresh StorageContext. Each instance draws its own random key and user id,
 * so rows left by other tests do not disturb the counts and lookups.
 */
using System;
using System.Data.Entity.Migrations;
using System.Linq;
using Sellerix.Storage.DAL;
using Sellerix.Storage.DAL.Migrations;
using Sellerix.Storage.DAL.Models;
using Sellerix.Storage.DAL.Services;
using Xunit;

namespace Storage.DAL.Tests
{
    public class JobTests
    {
        /// <summary>
        /// Capped at half of long.MaxValue so the _key + 1 and other + 1 used below cannot
        /// overflow.
        /// </summary>
        private readonly long _key = Random.Shared.NextInt64(1, long.MaxValue / 2);
        private readonly Guid _user = Guid.NewGuid();

        public JobTests()
        {
            new DbMigrator(new Configuration()).Update();
        }

        /// <summary>
        /// Saves one manager with reason test plus a pair per key holding that key's bytes, and
        /// returns the manager the context reports as added; with no keys, only the manager is
        /// saved.
        /// </summary>
        private StorageVersionManager Save(params long[] keys)
        {
            using (var context = new TrackedStorageContext())
            {
                var manager = StorageVersionManagerService.Create(context, _user, "test");
                foreach (var key in keys)
                    StoragePairService.Create(context, key, BitConverter.GetBytes(key), manager);
                context.SaveChanges();
                return context.AddedStorageVersionManager;
            }
        }

        [Fact]
        public void SaveVersionGivesThePairsTheManagersId()
        {
            var before = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            using (var context = new TrackedStorageContext())
            {
                var manager = StorageVersionManagerService.Create(context, _user, "save");
                StoragePairService.Create(context, _key, new byte[] { 1 }, manager);
                StoragePairService.Create(context, _key + 1, null, manager);
                context.SaveChanges();

                var saved = context.AddedStorageVersionManager;
                Assert.Same(manager, saved);
                Assert.True(saved.Id > 0);
                Assert.InRange(saved.Created, before, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
                Assert.Equal(2, context.AddedStoragePairs.Count);
                // Every pair, including the one with a null value, takes the saved manager's id as
                // its version.
                Assert.All(context.AddedStoragePairs, p => Assert.Equal(saved.Id, p.Version));
                Assert.All(context.AddedStoragePairs, p => Assert.True(p.Id > 0));
            }
        }

        [Fact]
        public void ReadPairsFindsNewestAndPreviousVersions()
        {
            var other = _key + 1;
            var first = Save(_key, other);
            var second = Save(_key);
            using (var context = new StorageContext())
            {
                Assert.Equal(second.Id, StoragePairService.LastOrDefault(context, _key).Version);

                // other + 1 was never saved, so only two pairs come back: the second save's
                // version for _key and the first save's version for other.
                var newest = StoragePairService.List(context, new[] { _key, other, other + 1 }).OrderBy(p => p.Key).ToList();
                Assert.Equal(new[] { second.Id, first.Id }, newest.Select(p => p.Version));
                Assert.All(newest, p => Assert.True(context.Entry(p).Reference(x => x.StorageVersionManager).IsLoaded));

                Assert.Equal(first.Id, StoragePairService.GetPreviousVersion(context, newest[0]).Version);
                Assert.Null(StoragePairService.GetPreviousVersion(context, newest[1]));

                // The first save wrote both keys and the second wrote only _key, and only _key
                // comes back for a query given the first version's id.
                Assert.Equal(new[] { _key }, StoragePairService.Query(context, first.Id).Where(p => p.Key == _key || p.Key == other).Select(p => p.Key));
                Assert.Equal(2, StorageVersionManagerService.Find(context, first.Id).StoragePairs.Count);
            }
        }

        [Fact]
        public void VersionHistoryFindsAndFiltersManagers()
        {
            var first = Save();
            var second = Save();
            using (var context = new StorageContext())
            {
                Assert.Equal(second.Id, StorageVersionManagerService.GetVersion(context));
                Assert.Equal(first.Id, StorageVersionManagerService.LastOrDefault(context, first.Id).Id);
                Assert.True(StorageVersionManagerService.Any(context, first.Id));
                Assert.Null(StorageVersionManagerService.Find(context, second.Id + 1000));
                Assert.False(StorageVersionManagerService.Any(context, second.Id + 1000));

                // _user is unique to this instance and Save always uses reason test, so exactly
                // the two saves match.
                Assert.Equal(2, StorageVersionManagerService.Query(context, userId: _user, reason: "test").Count());
                Assert.Empty(StorageVersionManagerService.Query(context, userId: _user, reason: "other"));
                // An empty result at second.Created, while second is found one second earlier,
                // fits only a created filter that keeps managers created strictly after the given
                // time.
                Assert.Empty(StorageVersionManagerService.Query(context, userId: _user, created: second.Created));
                Assert.Contains(StorageVersionManagerService.Query(context, userId: _user, created: second.Created - 1), m => m.Id == second.Id);
                Assert.Equal(context.StorageVersionManagers.Count(), StorageVersionManagerService.Query(context).Count());
            }
        }

        [Fact]
        public void StorageInfoEntriesAreCreatedUpdatedAndFound()
        {
            using (var context = new StorageContext())
            {
                StorageInfoService.UpdateOrCreate(context, _key, 1, 2, "old");
                // Grid key 0 is fixed, so every run writes this same entry, and the checks below
                // use Contains rather than a count.
                StorageInfoService.UpdateOrCreate(context, 0, 255, 255, "grid zero");
                context.SaveChanges();
                StorageInfoService.UpdateOrCreate(context, _key, 1, 2, "new");
                context.SaveChanges();
            }
            using (var context = new StorageContext())
            {
                // Single shows that the second call with the same three keys updated the entry
                // instead of adding one.
                Assert.Equal("new", StorageInfoService.Query(context, storageGridKey: _key).Single().Text);
                // Find takes the last two values in the opposite order from UpdateOrCreate and
                // Any: the entry written as 1, 2 is found as 2, 1.
                Assert.Equal("new", StorageInfoService.Find(context, _key, 2, 1).Text);
                Assert.Null(StorageInfoService.Find(context, _key, 1, 2));
                Assert.True(StorageInfoService.Any(context, _key, 1, 2));
                Assert.False(StorageInfoService.Any(context, _key, 2, 1));

                var gridZero = StorageInfoService.List(context);
                // List with no grid key gives only entries under grid key 0.
                Assert.All(gridZero, i => Assert.Equal(0, i.StorageGridKey));
                Assert.Contains(gridZero, i => i.Type == 255 && i.Index == 255 && i.Text == "grid zero");
            }
        }
    }
}
