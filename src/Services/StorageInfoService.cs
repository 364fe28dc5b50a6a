/*
 * Static helpers over StorageContext.StorageInfos that build filtered queries, find one row by its
 * three key parts, and add or update rows. Create and UpdateOrCreate only stage changes in the
 * context; nothing reaches the database until the caller saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sellerix.Storage.DAL.Models;

namespace Sellerix.Storage.DAL.Services
{
    public static class StorageInfoService
    {
        public static StorageInfo Create(StorageContext entity, long storageGridKey, byte type, byte index, string text)
        {
            var storageInfo = new StorageInfo(storageGridKey, type, index, text);
            return entity.StorageInfos.Add(storageInfo);
        }

        /// <summary>
        /// Each non-null argument adds an AND filter, and with all arguments null the whole set is
        /// returned. Text is matched by exact equality.
        /// </summary>
        public static IQueryable<StorageInfo> Query(StorageContext context,
            long? storageGridKey = null, byte? type = null, byte? index = null, string text = null)
        {
            IQueryable<StorageInfo> query = context.StorageInfos;

            if (storageGridKey != null)
            {
                query = query.Where(request => request.StorageGridKey == storageGridKey.Value);
            }

            if (type != null)
            {
                query = query.Where(request => request.Type == type.Value);
            }

            if (text != null)
            {
                query = query.Where(request => request.Text == text);
            }

            if (index != null)
            {
                query = query.Where(request => request.Index == index.Value);
            }

            return query;
        }

        /// <summary>
        /// Returns only rows whose StorageGridKey is 0, not the whole table.
        /// </summary>
        public static List<StorageInfo> List(StorageContext context)
        {
            return Query(context, storageGridKey: 0).ToList();
        }

        /// <summary>
        /// Parameter order here is index before type, unlike Create and UpdateOrCreate.
        /// </summary>
        public static StorageInfo Find(StorageContext context, long storageGridKey, byte index, byte type)
        {
            return context.StorageInfos.FirstOrDefault(x => x.StorageGridKey == storageGridKey &&
                                                            x.Index == index && x.Type == type);
        }

        /// <summary>
        /// An existing row is changed in place and is saved through change tracking; otherwise a
        /// new row is added. Find queries the database, so a row added earlier in this context but
        /// not yet saved is not found.
        /// </summary>
        public static StorageInfo UpdateOrCreate(StorageContext context, long storageGridKey, byte type, byte index, string text)
        {
            var item = Find(context, storageGridKey, index, type);

            if (item == null)
            {
                return Create(context, storageGridKey, type, index, text);
            }

            item.Text = text;

            return item;
        }

        public static bool Any(StorageContext context, long storageGridKey, byte type, byte index)
        {
            return Query(context, storageGridKey: storageGridKey, type: type, index: index).Any();
        }
    }
}
