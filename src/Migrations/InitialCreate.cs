namespace Sellerix.Storage.DAL.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class InitialCreate : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(InitialCreate));

        string IMigrationMetadata.Id
        {
            get { return "201707201035127_InitialCreate"; }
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
            CreateTable(
                "dbo.StoragePairs",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Key = c.Long(nullable: false),
                        Version = c.Int(nullable: false),
                        Value = c.Binary(),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.Key, t.Version }, unique: true, name: "IX_Key_Version")
                .Index(t => t.Version);
            
            CreateTable(
                "dbo.StorageInfoes",
                c => new
                    {
                        StorageGridKey = c.Long(nullable: false),
                        Type = c.Byte(nullable: false),
                        Index = c.Byte(nullable: false),
                        Text = c.String(),
                    })
                .PrimaryKey(t => new { t.StorageGridKey, t.Type, t.Index })
                .Index(t => new { t.StorageGridKey, t.Type, t.Index }, unique: true, name: "StorageInfoes_IX_StorageGridKey");
        }
        
        public override void Down()
        {
            DropTable("dbo.StorageInfoes");
            DropTable("dbo.StoragePairs");
        }
    }
}
