namespace Sellerix.Storage.DAL.Migrations
{
    using Sellerix.Common;
    using System;
    using System.CodeDom.Compiler;
    using System.Configuration;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    using Npgsql;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class InitStorageVersionManager : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(InitStorageVersionManager));

        string IMigrationMetadata.Id
        {
            get { return "201707250902490_InitStorageVersionManager"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        public override void Up()
        {
            this.Sql($"DELETE FROM dbo.\"StoragePairs\" WHERE \"Version\"=0;");

            object lastVersion;
            try
            {

                using (NpgsqlConnection conn = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["StorageEntities"].ConnectionString))
                {
                    conn.Open();

                    using (NpgsqlCommand cmd = new NpgsqlCommand())
                    {
                        cmd.Connection = conn;

                        cmd.CommandText = $"SELECT MAX(\"Version\") FROM dbo.\"StoragePairs\""; 

                        lastVersion = cmd.ExecuteScalar();
                    }

                    conn.Close();
                }
            }
            catch
            {
                throw;
            }

            if (lastVersion == null || lastVersion is DBNull)
                return;


            var max = Convert.ToInt32(lastVersion);
            var date = CustomDate.Now;
            for (int i = 1; i <= max; i++)
            {
                this.Sql($"Insert into dbo.\"StorageVersionManagers\"(\"UserId\", \"Created\",\"Reason\") values ('{System.Guid.Empty}', {date},'');");
            }
        }

        public override void Down()
        {
            this.Sql($"TRUNCATE TABLE dbo.\"StorageVersionManagers\";");
        }
    }
}
