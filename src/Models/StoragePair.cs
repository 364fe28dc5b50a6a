/*
 * Entity for one versioned binary value. Each row ties a long Key to a byte array and to the
 * StorageVersionManager whose Id equals its Version. The unique index allows at most one row per
 * Key and Version.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Sellerix.Storage.Common;

namespace Sellerix.Storage.DAL.Models
{
    [Serializable]
    public class StoragePair : IStoragePair
    {
        [Key]
        public int Id { get; set; }

        [Index("IX_Key_Version", 0, IsUnique = true)]
        public long Key { get; set; }

        [Index("IX_Version", 0, IsUnique = false)]
        [Index("IX_Key_Version", 1, IsUnique = true)]
        public int Version { get; set; }
        public byte[] Value { get; set; }

        /// <summary>
        /// Version doubles as the foreign key, so the constructor taking a manager leaves Version
        /// at 0 and relies on EF to fill it from the navigation when saving.
        /// </summary>
        [ForeignKey("Version")]
        public virtual StorageVersionManager StorageVersionManager { get; set; }

        public StoragePair() { }

        public StoragePair(long key, byte[] value, int version)
        {
            this.Key = key;
            this.Value = value;
            this.Version = version;
        }

        public StoragePair(long key, byte[] value, StorageVersionManager versionManager)
        {
            this.Key = key;
            this.Value = value;
            this.StorageVersionManager = versionManager;
        }

        /// <summary>
        /// Two nulls count as unchanged, and null against any array, even an empty one, counts as
        /// changed. Otherwise the contents are compared element by element.
        /// </summary>
        public bool IsChanged(byte[] bytes)
        {
            if (Value == null)
                return bytes != null;

            return bytes == null || !Value.SequenceEqual(bytes);
        }
    }
}
