/*
 * Static helpers over StorageVersionManagers: lookups by Id, a filtered query, staging a new
 * manager, and reading the current version number, which is the largest Id.
 */
using System;
using System.Linq;
using Sellerix.Storage.DAL.Models;

namespace Sellerix.Storage.DAL.Services
{
    public static class StorageVersionManagerService
    {
        /// <summary>
        /// Filtering on a single Id leaves at most one row, so the ordering does not change the
        /// result and this behaves like Find.
        /// </summary>
        public static StorageVersionManager LastOrDefault(StorageContext context, int id)
        {
            return context.StorageVersionManagers
                          .OrderByDescending(x => x.Id)
                          .FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// The new row has Id 0 until it is saved. Pairs created with this object take its assigned
        /// Id as their Version.
        /// </summary>
        public static StorageVersionManager Create(StorageContext entity, Guid userId, string reason)
        {
            var storageVersionManager = new StorageVersionManager(userId, reason);
            return entity.StorageVersionManagers.Add(storageVersionManager);
        }

        /// <summary>
        /// The created filter keeps rows strictly after the given value, while userId and reason
        /// match by equality.
        /// </summary>
        public static IQueryable<StorageVersionManager> Query(StorageContext context,
            Guid? userId = null, int? created = null, string reason = null)
        {
            IQueryable<StorageVersionManager> query = context.StorageVersionManagers;

            if (userId != null)
            {
                query = query.Where(request => request.UserId == userId.Value);
            }

            if (created != null)
            {
                query = query.Where(request => request.Created > created.Value);
            }

            if (reason != null)
            {
                query = query.Where(request => request.Reason == reason);
            }

            return query;
        }

        public static bool Any(StorageContext context, int storageVersionId)
        {
            return context.StorageVersionManagers.Any(x => x.Id == storageVersionId);
        }

        public static StorageVersionManager Find(StorageContext context, int storageVersionId)
        {
            return context.StorageVersionManagers.FirstOrDefault(x => x.Id == storageVersionId);
        }

        /// <summary>
        /// Returns 0 when the table is empty, since FirstOrDefault on an int yields its default.
        /// </summary>
        public static int GetVersion(StorageContext context)
        {
            return context.StorageVersionManagers
                        .OrderByDescending(x => x.Id)
                        .Select(x=>x.Id)
                        .FirstOrDefault();
        }
    }
}
