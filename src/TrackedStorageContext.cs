/*
 * Context that remembers what a SaveChanges call inserted. Before saving it captures the tracker
 * entries in Added state. After the base save, when keys have been assigned, it exposes the added
 * pairs and one added version manager. A failed save leaves the previous results in place.
 */
using Sellerix.Storage.DAL.Models;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace Sellerix.Storage.DAL
{
    public class TrackedStorageContext : StorageContext
    {
        public StorageVersionManager AddedStorageVersionManager { get; private set; }
        public IList<StoragePair> AddedStoragePairs { get; private set; }

        private List<DbEntityEntry<StorageVersionManager>> _addedStorageVersionManagers;
        private List<DbEntityEntry<StoragePair>> _addedStoragePairs;
        /// <summary>
        /// Stashing must come first, because after base.SaveChanges the entries become Unchanged
        /// and can no longer be picked out as Added.
        /// </summary>
        public override int SaveChanges()
        {
            StashAddedStorageVersionManager();
            StashAddedStoragePairs();

            var changes = base.SaveChanges();
            StoreAddedStorageVersionManager();
            StoreAddedStoragePairs();
            return changes;
        }

        private void StashAddedStorageVersionManager()
        {
            _addedStorageVersionManagers = By<StorageVersionManager>(EntityState.Added).ToList();
        }

        private void StoreAddedStorageVersionManager()
        {
            if (_addedStorageVersionManagers != null)
            {
                // When one save inserts several managers, only the one with the largest
                // database-assigned Id is kept; when it inserts none, this becomes null.
                AddedStorageVersionManager = _addedStorageVersionManagers.Select(x => x.Entity).OrderByDescending(x => x.Id).FirstOrDefault();
            }
        }

        private void StashAddedStoragePairs()
        {
            _addedStoragePairs = By<StoragePair>(EntityState.Added).ToList();
        }

        private void StoreAddedStoragePairs()
        {
            if (_addedStoragePairs != null)
            {
                AddedStoragePairs = _addedStoragePairs.Select(x => x.Entity).ToList();
            }
        }

        private IEnumerable<DbEntityEntry<T>> By<T>(EntityState state) where T : class
        {
            return ChangeTracker.Entries<T>().Where(e => e.State == state);
        }
    }
}
