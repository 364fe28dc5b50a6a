/*
 * Entity Framework context for the three storage tables, using the StorageEntities connection by
 * default. The static constructor disables database initialization for this type, so opening a
 * context never creates or checks the schema.
 */
using Sellerix.Storage.Common;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace Sellerix.Storage.DAL
{
    public class StorageContext : DbContext
    {
        static StorageContext()
        {
            Database.SetInitializer<StorageContext>(null);
        }

        /// <summary>
        /// This initializer does nothing when run, and the static constructor does not register it.
        /// </summary>
        public class Initializer : IDatabaseInitializer<StorageContext>
        {
            public void InitializeDatabase(StorageContext context)
            {
            }
        }

        public StorageContext() : this("StorageEntities") { }
        
        public StorageContext(string nameOrConnectionString)
            : base(nameOrConnectionString)
        {
            // Lazy loading lets virtual navigations such as StoragePair.StorageVersionManager load
            // on first access.
            Configuration.LazyLoadingEnabled = true;
        }

        public DbSet<DAL.Models.StoragePair> StoragePairs { get; set; }
        public DbSet<DAL.Models.StorageVersionManager> StorageVersionManagers { get; set; }
        public DbSet<DAL.Models.StorageInfo> StorageInfos { get; set; }

        public static StorageContext Create()
        {
            return new StorageContext();
        }
    }
}
