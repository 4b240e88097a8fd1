/*
 * Records who created, last updated, archived and deleted something, and when; each user is a
 * ComponentData wrapper, so it also carries a status.
 */
using System;
using System.Runtime.Serialization;

namespace velneNex.Umbrella.Data.Contract.Security
{
    [DataContract]
    public class AuditableData : KnownData
    {
        [DataMember]
        public ComponentData<UserData> CreatedBy { get; set; }
        
        [DataMember]
        public ComponentData<UserData> LastUpdatedBy { get; set; }
        
        [DataMember]
        public ComponentData<UserData> ArchivedBy { get; set; }
        
        [DataMember]
        public ComponentData<UserData> DeletedBy { get; set; }
        
        /// <summary>
        /// The dates are nullable, so a step that has not happened can stay unset.
        /// </summary>
        [DataMember]
        public DateTime? CreatedDate { get; set; }
        
        [DataMember]
        public DateTime? LastUpdatedDate { get; set; }
        
        [DataMember]
        public DateTime? ArchivedDate { get; set; }
        
        [DataMember]
        public DateTime? DeletedDate { get; set; }
    }
}
