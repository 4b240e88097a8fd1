// Replaces the store model of System.Data.Entity.SqlServerCompact (EntityFramework.SqlServerCompact) as far as the product's
// mappings need more than SQLite's: SQLite's EF6 provider manifest, plus SQL Server Compact's "rowversion" store type.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Linq;
using System.Xml;

namespace System.Data.SqlServerCe
{
    internal sealed class SqlCeProviderManifest : DbXmlEnabledProviderManifest
    {
        private const string RowVersionTypes =
            "<ProviderManifest Namespace=\"{0}\" xmlns=\"http://schemas.microsoft.com/ado/2006/04/edm/providermanifest\"><Types>"
            + "<Type Name=\"rowversion\" PrimitiveTypeKind=\"Binary\"><FacetDescriptions>"
            + "<MaxLength DefaultValue=\"8\" Constant=\"true\" /><FixedLength DefaultValue=\"true\" Constant=\"true\" />"
            + "</FacetDescriptions></Type></Types></ProviderManifest>";

        private readonly DbProviderManifest _inner;
        private readonly ReadOnlyCollection<PrimitiveType> _storeTypes;

        public SqlCeProviderManifest(DbProviderManifest inner)
            : base(XmlReader.Create(new StringReader(string.Format(RowVersionTypes, inner.NamespaceName))))
        {
            _inner = inner;
            _storeTypes = inner.GetStoreTypes().Concat(base.GetStoreTypes()).ToList().AsReadOnly();
        }

        /// <summary>
        /// SQLite's SQL generation accepts only its own manifest.
        /// </summary>
        public DbProviderManifest Inner
        {
            get { return _inner; }
        }

        public override ReadOnlyCollection<PrimitiveType> GetStoreTypes()
        {
            return _storeTypes;
        }

        public override ReadOnlyCollection<EdmFunction> GetStoreFunctions()
        {
            return _inner.GetStoreFunctions();
        }

        public override ReadOnlyCollection<FacetDescription> GetFacetDescriptions(EdmType edmType)
        {
            return IsRowVersion(edmType) ? base.GetFacetDescriptions(edmType) : _inner.GetFacetDescriptions(edmType);
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            if (IsRowVersion(storeType.EdmType))
            {
                return TypeUsage.CreateBinaryTypeUsage(PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.Binary), true, 8);
            }

            return _inner.GetEdmType(storeType);
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            // Store types come from SQLite's manifest, so none maps back to rowversion, unlike SQL
            // Server Compact's manifest, whose store types are its own.
            return _inner.GetStoreType(edmType);
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            return _inner.GetInformation(informationType);
        }

        public override bool SupportsEscapingLikeArgument(out char escapeCharacter)
        {
            return _inner.SupportsEscapingLikeArgument(out escapeCharacter);
        }

        public override string EscapeLikeArgument(string argument)
        {
            return _inner.EscapeLikeArgument(argument);
        }

        public override bool SupportsInExpression()
        {
            return _inner.SupportsInExpression();
        }

        public override bool SupportsIntersectAndUnionAllFlattening()
        {
            return _inner.SupportsIntersectAndUnionAllFlattening();
        }

        private bool IsRowVersion(EdmType type)
        {
            return StoreTypeNameToStorePrimitiveType.Values.Contains(type);
        }
    }
}
