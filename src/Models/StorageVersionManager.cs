/*
 * Entity for one version, whose Id is the number StoragePair.Version points at; it records a user,
 * a reason and a Created value taken from CustomDate.Now at construction.
 */
using Sellerix.Common;
using System;
using System.Collections.Generic;

namespace Sellerix.Storage.DAL.Models
{
    [Serializable]
    public class StorageVersionManager
    {
        public int Id { get; set; }

        public Guid UserId { get; set; }

        public int Created { get; set; }

        public string Reason { get; set; }
        public virtual ICollection<StoragePair> StoragePairs { get; set; }

        public StorageVersionManager()
        {
            Created = CustomDate.Now;
        }

        public StorageVersionManager(Guid userId, string reason) : this()
        {
            this.UserId = userId;
            this.Reason = reason;
        }
    }
}
