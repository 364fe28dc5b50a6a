/*
 * Migrations configuration for StorageContext with automatic migrations off, so DbMigrator applies
 * only the explicit migration classes.
 */
namespace Sellerix.Storage.DAL.Migrations
{
    using System.Data.Entity.Migrations;

    public sealed class Configuration : DbMigrationsConfiguration<StorageContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
        }
    }
}
