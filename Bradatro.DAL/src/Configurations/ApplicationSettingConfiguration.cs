/*
 * Maps ApplicationSetting for Entity Framework. Id is the key, Name and Value are required
 * columns, and Version is a rowversion that the database maintains.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using Bradatro.DAL.Entities;

namespace Bradatro.DAL.Configurations
{
    internal class ApplicationSettingConfiguration : EntityTypeConfiguration<ApplicationSetting>
    {
        public ApplicationSettingConfiguration()
        {
            HasKey( x => x.Id );

            // As a computed concurrency token, the loaded Version goes into the WHERE clause of
            // updates and deletes. A row changed elsewhere then makes SaveChanges throw instead of
            // being overwritten.
            Property( x => x.Version )
               .HasColumnType( "rowversion" )
               .HasDatabaseGeneratedOption( DatabaseGeneratedOption.Computed )
               .IsConcurrencyToken();

            Property( x => x.Name )
               .IsRequired();

            Property( x => x.Value )
               .IsRequired();
        }
    }
}
