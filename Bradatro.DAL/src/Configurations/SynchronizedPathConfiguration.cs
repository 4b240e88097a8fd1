/*
 * Maps SynchronizedPath with Id as key, required Path and IsWatched, and a database-generated
 * rowversion Version used as a concurrency token. TargetAlbum is left to Entity Framework
 * conventions.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using Bradatro.DAL.Entities;

namespace Bradatro.DAL.Configurations
{
    public class SynchronizedPathConfiguration : EntityTypeConfiguration<SynchronizedPath>
    {
        public SynchronizedPathConfiguration()
        {
            HasKey( x => x.Id );

            Property( x => x.Version )
               .HasColumnType( "rowversion" )
               .HasDatabaseGeneratedOption( DatabaseGeneratedOption.Computed )
               .IsConcurrencyToken();

            Property( x => x.Path )
               .IsRequired();

            Property( x => x.IsWatched )
               .IsRequired();
        }
    }
}
