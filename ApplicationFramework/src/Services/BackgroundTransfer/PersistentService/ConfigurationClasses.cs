/*
 * Entity Framework code-first mappings for the persisted background transfer item, its extra data
 * rows and its two stream provider types. Properties holding rich values (state, error,
 * preference, headers, parameters, the extra data dictionary) are excluded from mapping. Each is
 * paired with a mapped scalar, byte array or collection property, and only that paired property
 * reaches the database.
 */
using System;
using System.Data.Entity.ModelConfiguration;

using ApplicationFramework.DAL;
using ApplicationFramework.Utils.SteamProviders;


namespace ApplicationFramework.Services.BackgroundTransfer.PersistentService
{
    /// <summary>
    /// Configuration for a FileStreamProvider.
    /// </summary>
	public class FileStreamProviderConfiguration : EntityTypeConfiguration<FileStreamProvider>
	{
	    public FileStreamProviderConfiguration()
		{
			HasKey(p => p.Id);

			Property(p => p.FileName).IsRequired();
			Property(p => p.ContentType).IsRequired();
			Property(p => p.IsTempFile);
			// ServiceLocator is excluded from mapping, so it is not stored with the provider row.
			Ignore(p => p.ServiceLocator);
        }
	}

    /// <summary>
    /// Configuration for a ParameteredMultiPartStreamProvider.
    /// </summary>
    public class ParameteredMultiPartStreamProviderConfiguration : EntityTypeConfiguration<ParameteredMultiPartStreamProvider>
    {
        /// <summary>
        /// No key is declared here; the type derives from FileStreamProvider and is mapped under
        /// that configuration's Id key.
        /// </summary>
        public ParameteredMultiPartStreamProviderConfiguration()
        {
            // The dictionary cannot be mapped directly; ParametersValue, its binary-serialized
            // form, is stored in its place.
            Ignore(p => p.Parameters);
            Property(p => p.ParametersValue).IsRequired();

            Property(p => p.FileParamName).IsRequired();
            Property(p => p.FileContentType).IsRequired();
            Property(p => p.FileNameValue);
        }
    }

    /// <summary>
    /// Configuration for a PersistentBackgroundTransferItem.
    /// </summary>
	public class PersistentBackgroundTransferItemConfiguration : ExtendedEntityTypeConfiguration<PersistentBackgroundTransferItem>
	{
        public PersistentBackgroundTransferItemConfiguration()
		{
			HasKey(i => i.Id);

			Property(i => i.Uri).IsRequired();
			Property(i => i.Scope);

			Property(i => i.EnqueuedDate).IsRequired();
			Property(i => i.LastUpdateDate).IsRequired();

			Property(i => i.Method);

            //Relationship
            Ignore(i => i.UploadContent);
            // An item may lack an upload file but must always have a download file.
            HasOptional(i => i.UploadFile);
            
			Ignore(i => i.DownloadContent);
            HasRequired(i => i.DownloadFile);

            Ignore(i => i.State);
            // The state is stored as an int, and the Where(ItemTransferState) extension compares
            // against this column.
            Property(i => i.StateValue).IsRequired();

            Ignore(i => i.Error);
            Property(i => i.ErrorValue);

            Ignore(i => i.TransferPreference);
            Property(i => i.TransferPreferenceValue).IsRequired();

            Ignore(i => i.Headers);
            Property(p => p.HeadersValue).IsRequired();

            //Use for extra data support
            Ignore(i => i.ExtraData);
            // Extra data rows need a parent item and are deleted together with it.
            HasMany(i => i.ExtraDataValue).WithRequired().WillCascadeOnDelete(true);

			// The index is named by a string, so renaming StateValue requires changing it here
			// too; state filters such as the one in TryRemove query this column.
			AddIndex("StateValue");
		}

        
    }

    /// <summary>
    /// Configuration for a PersistentBackgroundTransferExtraData.
    /// </summary>
    public class PersistentBackgroundTransferExtraDataConfiguration : EntityTypeConfiguration<PersistentBackgroundTransferExtraData>
    {
        public PersistentBackgroundTransferExtraDataConfiguration()
        {
            HasKey(d => d.Id);

            Property(d => d.Key).IsRequired();
            Property(d => d.Value);
        }
    }
}
