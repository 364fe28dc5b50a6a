/*
 * Entity row holding a text value addressed by the three-part key StorageGridKey, Type, Index. The
 * key values are supplied by callers rather than generated by the database, and a unique index
 * repeats the same three columns in the same order.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Sellerix.Storage.DAL.Models
{
    [Serializable]
    public class StorageInfo
    {
        /// <summary>
        /// Only the relative Column orders matter for the composite key, giving grid key, then
        /// Type, then Index.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [Index("StorageInfoes_IX_StorageGridKey", IsUnique = true, Order = 0)]
        public long StorageGridKey { get; set; }


        [Key]
        [Column(Order = 10)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [Index("StorageInfoes_IX_StorageGridKey", IsUnique = true, Order = 1)]
        public byte Type { get; set; }


        [Key]
        [Column(Order = 20)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [Index("StorageInfoes_IX_StorageGridKey", IsUnique = true, Order = 2)]
        public byte Index { get; set; }

        public string Text { get; set; }

        public StorageInfo() { }

        public StorageInfo(long storageGridKey, byte type, byte index, string text)
        {
            this.StorageGridKey = storageGridKey;
            this.Type = type;
            this.Index = index;
            this.Text = text;
        }
    }
}
