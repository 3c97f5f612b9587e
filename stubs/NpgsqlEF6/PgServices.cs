// Stand-in for an EF6 provider for PostgreSQL: the provider services and manifest that let
// Elvevan's db_ElvevanEntities run on Npgsql. It covers the store types and command trees that the site uses.
using System;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Xml;
using Npgsql;

namespace NpgsqlEF6
{
    public class PgServices : DbProviderServices
    {
        public static readonly PgServices Instance = new PgServices();

        protected override string GetDbProviderManifestToken(DbConnection connection) => "pg";

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) => PgManifest.Instance;

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var command = new NpgsqlCommand();
            foreach (var parameter in commandTree.Parameters)
                command.Parameters.Add(PgSqlGenerator.Parameter(parameter.Key, parameter.Value, null));
            command.CommandText = new PgSqlGenerator(command).Generate(commandTree);
            return CreateCommandDefinition(command);
        }
    }

    public class PgManifest : DbXmlEnabledProviderManifest
    {
        public static readonly PgManifest Instance = new PgManifest();

        /// <summary>
        /// Only int4, text, timestamp and bool are declared, and StoreTypeName throws
        /// NotSupportedException for any other kind, such as Int64 or Decimal; Npgsql's EF6
        /// provider maps many more PostgreSQL types.
        /// </summary>
        const string Xml = @"<ProviderManifest Namespace=""Pg"" xmlns=""http://schemas.microsoft.com/ado/2006/04/edm/providermanifest"">
  <Types>
    <Type Name=""int4"" PrimitiveTypeKind=""Int32"" />
    <Type Name=""text"" PrimitiveTypeKind=""String"">
      <FacetDescriptions>
        <MaxLength DefaultValue=""1073741823"" Constant=""true"" />
        <Unicode DefaultValue=""true"" Constant=""true"" />
        <FixedLength DefaultValue=""false"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""timestamp"" PrimitiveTypeKind=""DateTime"">
      <FacetDescriptions>
        <Precision DefaultValue=""6"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""bool"" PrimitiveTypeKind=""Boolean"" />
  </Types>
  <Functions />
</ProviderManifest>";

        PgManifest() : base(XmlReader.Create(new StringReader(Xml))) { }

        public static string StoreTypeName(TypeUsage edmType)
        {
            switch (((PrimitiveType)edmType.EdmType).PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Int32: return "int4";
                case PrimitiveTypeKind.String: return "text";
                case PrimitiveTypeKind.DateTime: return "timestamp";
                case PrimitiveTypeKind.Boolean: return "bool";
                default: throw new NotSupportedException(edmType.EdmType.Name);
            }
        }

        public override TypeUsage GetStoreType(TypeUsage edmType) =>
            TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType[StoreTypeName(edmType)]);

        public override TypeUsage GetEdmType(TypeUsage storeType) =>
            TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToEdmPrimitiveType[storeType.EdmType.Name]);

        /// <summary>
        /// Throws for every request, where a full provider returns its store schema XML here.
        /// </summary>
        protected override XmlReader GetDbInformation(string informationType) => throw new NotSupportedException(informationType);
    }
}
