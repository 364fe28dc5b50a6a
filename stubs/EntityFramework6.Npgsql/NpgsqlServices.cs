// Stand-in for the EntityFramework6.Npgsql package: the EF6 provider services and manifest for PostgreSQL,
// handing all database work to Npgsql.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Data.Entity.Migrations.Sql;
using System.IO;
using System.Linq;
using System.Xml;

namespace Npgsql
{
    public class NpgsqlServices : DbProviderServices
    {
        public static NpgsqlServices Instance { get; } = new NpgsqlServices();

        private NpgsqlServices()
        {
            DbProviderFactories.RegisterFactory("Npgsql", NpgsqlFactory.Instance);
            AddDependencyResolver(new SingletonDependencyResolver<Func<MigrationSqlGenerator>>(
                () => new NpgsqlMigrationSqlGenerator(), "Npgsql"));
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var generator = new NpgsqlSqlGenerator(false);
            var command = new NpgsqlCommand(generator.Generate(commandTree));
            command.Parameters.AddRange(generator.Parameters.ToArray());
            foreach (var parameter in commandTree.Parameters)
                command.Parameters.Add(new NpgsqlParameter(parameter.Key, null));
            return CreateCommandDefinition(command);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            // Always reports the fixed token 15, whatever server the connection reaches, whereas
            // the real Npgsql provider reads the version from the server.
            return "15";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return new NpgsqlProviderManifest();
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            using (var clone = (DbConnection)((ICloneable)connection).Clone())
            {
                try
                {
                    clone.Open();
                    return true;
                }
                catch (PostgresException e) when (e.SqlState == "3D000")
                {
                    return false;
                }
            }
        }
    }

    public class NpgsqlProviderManifest : DbXmlEnabledProviderManifest
    {
        internal static readonly Dictionary<PrimitiveTypeKind, string> StoreTypes = new Dictionary<PrimitiveTypeKind, string>
        {
            [PrimitiveTypeKind.Int64] = "int8",
            [PrimitiveTypeKind.Int32] = "int4",
            [PrimitiveTypeKind.Byte] = "int2",
            [PrimitiveTypeKind.Guid] = "uuid",
            [PrimitiveTypeKind.Boolean] = "bool",
            [PrimitiveTypeKind.String] = "text",
            [PrimitiveTypeKind.Binary] = "bytea",
            [PrimitiveTypeKind.DateTime] = "timestamp",
        };

        private const string SizeFacets = "<MaxLength Minimum=\"1\" Maximum=\"1073741823\" DefaultValue=\"1073741823\" Constant=\"false\" />" +
            "<FixedLength DefaultValue=\"false\" Constant=\"true\" />";

        public NpgsqlProviderManifest() : base(XmlReader.Create(new StringReader(
            "<ProviderManifest Namespace=\"Npgsql\" xmlns=\"http://schemas.microsoft.com/ado/2006/04/edm/providermanifest\"><Types>" +
            string.Concat(StoreTypes.Select(t => $"<Type Name=\"{t.Value}\" PrimitiveTypeKind=\"{t.Key}\"><FacetDescriptions>{Facets(t.Key)}</FacetDescriptions></Type>")) +
            "</Types></ProviderManifest>")))
        {
        }

        private static string Facets(PrimitiveTypeKind kind)
        {
            switch (kind)
            {
                case PrimitiveTypeKind.String:
                    return SizeFacets + "<Unicode DefaultValue=\"true\" Constant=\"true\" />";
                case PrimitiveTypeKind.Binary:
                    return SizeFacets;
                case PrimitiveTypeKind.DateTime:
                    return "<Precision Minimum=\"0\" Maximum=\"6\" DefaultValue=\"6\" Constant=\"false\" />";
                default:
                    return "";
            }
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            return TypeUsage.CreateDefaultTypeUsage(PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind));
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            // Only the eight kinds in StoreTypes are mapped, so any other kind, such as Decimal or
            // Double, throws KeyNotFoundException here, while the real manifest maps many more
            // PostgreSQL types.
            return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType[StoreTypes[((PrimitiveType)edmType.EdmType).PrimitiveTypeKind]]);
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            // Gives null for every information type, while the real manifest supplies the store
            // schema definition and mapping.
            return null;
        }
    }
}
