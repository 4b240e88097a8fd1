/*
 * Maps EncryptedBradatroLogin with Id as key and Version as a database-generated rowversion
 * concurrency token.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using Bradatro.DAL.Entities;

namespace Bradatro.DAL.Configurations
{
    internal class EncryptedBradatroLoginConfiguration : EntityTypeConfiguration<EncryptedBradatroLogin>
    {
        public EncryptedBradatroLoginConfiguration()
        {
            HasKey( x => x.Id );

            Property( x => x.Version )
               .HasColumnType( "rowversion" )
               .HasDatabaseGeneratedOption( DatabaseGeneratedOption.Computed )
               .IsConcurrencyToken();

            // Holds the bytes from SecurityHelper.Encrypt; a null array fails validation.
            Property( x => x.Data )
               .IsRequired();
        }
    }
}
