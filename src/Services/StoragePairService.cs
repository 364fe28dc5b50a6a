/*
 * Static read helpers over StoragePairs, plus Create, which stages a pair tied to a version
 * manager object. The latest row is picked by highest Id in LastOrDefault and by highest Version
 * elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sellerix.Storage.DAL.Models;
using System.Data.Entity;

namespace Sellerix.Storage.DAL.Services
{
    public static class StoragePairService
    {
        /// <summary>
        /// The latest row for the key is the one with the largest Id, not the largest Version.
        /// </summary>
        public static StoragePair LastOrDefault(StorageContext context, long storageKey)
        {
            return context.StoragePairs
                          .OrderByDescending(x => x.Id)
                          .FirstOrDefault(x => x.Key == storageKey);
        }

        public static StoragePair Create(StorageContext entity, long storageKey, byte[] value, StorageVersionManager storageVersionManager)
        {
            var storagePair = new StoragePair(storageKey, value, storageVersionManager);
            return entity.StoragePairs.Add(storagePair);
        }

        /// <summary>
        /// The comparison is strictly greater, so passing 5 returns pairs of versions 6 and up
        /// across all keys.
        /// </summary>
        public static IQueryable<StoragePair> Query(StorageContext context,
            int version)
        {
            IQueryable<StoragePair> query = context.StoragePairs.Where(x => x.Version > version);

            return query;
        }

        /// <summary>
        /// Using 0 as the lower bound returns every pair with a positive version.
        /// </summary>
        public static List<StoragePair> List(StorageContext context)
        {
            return Query(context, 0).ToList();
        }

        /// <summary>
        /// Rows for all requested keys are loaded with their managers and grouped in memory. Each
        /// key yields its highest-Version row, and keys with no rows are absent from the result.
        /// </summary>
        public static IList<StoragePair> List(StorageContext context, IEnumerable<long> keys)
        {
            return context.StoragePairs
                          .Where(x => keys.Contains(x.Key))
                          .Include(x=>x.StorageVersionManager)
                          .ToList()
                          .GroupBy(x => x.Key)
                          .Select(x => x.OrderByDescending(y=>y.Version).FirstOrDefault())
                          .ToList();
        }

        /// <summary>
        /// Returns the nearest lower version of the same key, or null when none exists.
        /// </summary>
        public static StoragePair GetPreviousVersion(StorageContext context, StoragePair storagePair)
        {
            return context.StoragePairs.Where(x => x.Key == storagePair.Key && x.Version < storagePair.Version)
                          .OrderByDescending(x => x.Version)
                          .FirstOrDefault();
        }
    }
}
