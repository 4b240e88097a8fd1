/*
 * Maps SynchronizedFile with Id as key. FullPath, DateModified and Size are required and
 * TargetAlbum is nullable, and indexes are declared on FullPath and TargetAlbum through the base
 * class's AddIndex.
 */
using ApplicationFramework.DAL;
using Bradatro.DAL.Entities;

namespace Bradatro.DAL.Configurations
{
    public class SynchronizedFileConfiguration : ExtendedEntityTypeConfiguration<SynchronizedFile>
    {
        public SynchronizedFileConfiguration()
        {
            HasKey( x => x.Id );

            Property( x => x.FullPath )
               .IsRequired();

            Property( x => x.TargetAlbum )
               .IsOptional();

            Property( x => x.DateModified )
               .IsRequired();

            Property( x => x.Size )
               .IsRequired();

            // These are plain strings, not lambdas, so they must be kept in step with the property
            // names by hand.
            AddIndex( "FullPath" );
            AddIndex( "TargetAlbum" );
        }
    }
}
