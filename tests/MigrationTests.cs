/*
 * Tests that walk the schema down to no migrations and back up with DbMigrator, counting tables in
 * the dbo schema through information_schema. They drop and recreate the tables the other test
 * classes use, which is why test parallelization is turned off for the assembly.
 */
using System;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Linq;
using Npgsql;
using Sellerix.Storage.DAL;
using Sellerix.Storage.DAL.Migrations;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Storage.DAL.Tests
{
    public class MigrationTests
    {
        private static int Tables(StorageContext context)
        {
            return context.Database.SqlQuery<int>("SELECT count(*)::int FROM information_schema.tables WHERE table_schema = @schema",
                new NpgsqlParameter("schema", "dbo")).Single();
        }

        [Fact]
        public void UpdateCreatesTheTablesAndTargetZeroDropsThem()
        {
            var migrator = new DbMigrator(new Configuration());
            using (var context = new StorageContext())
            {
                migrator.Update("0");
                Assert.Equal(0, Tables(context));

                migrator.Update();
                Assert.Equal(3, migrator.GetDatabaseMigrations().Count());
                Assert.Empty(migrator.GetPendingMigrations());
                Assert.Equal(4, Tables(context));
            }
        }

        [Fact]
        public void UpdateBackfillsOneManagerPerVersionAndDropsVersionZero()
        {
            var migrator = new DbMigrator(new Configuration());
            migrator.Update("0");
            migrator.Update("201707201035127_InitialCreate");
            using (var context = new StorageContext())
            {
                // Raw rows at versions 0, 1, 2, 2 and 3 hold three distinct non-zero versions, so
                // the later migrations are expected to create three managers and remove the
                // version 0 row.
                foreach (var (key, version) in new[] { (1, 0), (1, 1), (1, 2), (2, 2), (1, 3) })
                    context.Database.ExecuteSqlCommand("INSERT INTO dbo.\"StoragePairs\" (\"Key\", \"Version\") VALUES (@key, @version)",
                        new NpgsqlParameter("key", (long)key), new NpgsqlParameter("version", version));

                migrator.Update();

                Assert.Equal(3, context.StorageVersionManagers.Count());
                Assert.DoesNotContain(context.StoragePairs, p => p.Version == 0);
            }
        }

        [Fact]
        public void UpdateFailsWhenTheConfigsDatabaseCannotGiveTheLastVersion()
        {
            new DbMigrator(new Configuration()).Update("0");
            // Derives a second connection string by renaming the database in the StorageEntities
            // one, so only the migrator's target differs from the database that was reset to zero
            // just above.
            var other = System.Configuration.ConfigurationManager.ConnectionStrings["StorageEntities"].ConnectionString.Replace("Database=storage", "Database=storage_other");
            var migrator = new DbMigrator(new Configuration { TargetDatabase = new DbConnectionInfo(other, "Npgsql") });

            Assert.ThrowsAny<Exception>(() => migrator.Update());
            Assert.Contains("201707250902490_InitStorageVersionManager", migrator.GetPendingMigrations());
        }
    }
}
