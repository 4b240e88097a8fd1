/*
 * Adds audit state to an entity: who created, last updated, archived and deleted it, and when.
 * Archiving and deletion are recorded only as timestamps, so IsArchived and IsDeleted just test
 * whether a date is present. The matching By users are left for callers to set. Every audit
 * property writes through SetValue, and an extension decides whether an item was active at a given
 * moment.
 */
using System;
using System.Linq.Expressions;

namespace velneNex.Umbrella.Entities.Security
{
    public abstract class Auditable : Entity
    {
        private User createdBy;
        private DateTime? createdDate;
        private User lastUpdatedBy;
        private DateTime? lastUpdatedDate;
        private User archivedBy;
        private DateTime? archivedDate;
        private User deletedBy;
        private DateTime? deletedDate;

        public virtual void Archive()
        {
            // Uses local time rather than UTC, and calling it again overwrites the earlier date.
            ArchivedDate = DateTime.Now;
        }

        public virtual void UnArchive()
        {
            if (IsArchived)
            {
                ArchivedDate = null;
            }
        }

        public virtual void Delete()
        {
            DeletedDate = DateTime.Now;
        }

        public virtual bool IsArchived
        {
            get { return ArchivedDate.HasValue; }
        }

        public virtual bool IsDeleted
        {
            get { return DeletedDate.HasValue; }
        }

        public virtual User CreatedBy
        {
            get { return createdBy; }
            set { this.SetValue(() => CreatedBy, ref createdBy, value); }
        }

        public virtual DateTime? CreatedDate
        {
            get { return createdDate; }
            set { this.SetValue(() => CreatedDate, ref createdDate, value); }
        }

        public virtual User LastUpdatedBy
        {
            get { return lastUpdatedBy; }
            set { this.SetValue(() => LastUpdatedBy, ref lastUpdatedBy, value); }
        }

        public virtual DateTime? LastUpdatedDate
        {
            get { return lastUpdatedDate; }
            set { this.SetValue(() => LastUpdatedDate, ref lastUpdatedDate, value); }
        }

        public virtual User ArchivedBy
        {
            get { return archivedBy; }
            set { this.SetValue(() => ArchivedBy, ref archivedBy, value); }
        }

        public virtual DateTime? ArchivedDate
        {
            get { return archivedDate; }
            set { this.SetValue(() => ArchivedDate, ref archivedDate, value); }
        }

        public virtual User DeletedBy
        {
            get { return deletedBy; }
            set { this.SetValue(() => DeletedBy, ref deletedBy, value); }
        }

        public virtual DateTime? DeletedDate
        {
            get { return deletedDate; }
            set { this.SetValue(() => DeletedDate, ref deletedDate, value); }
        }
    }

    public static class AuditableExtensions
    {
        public static bool IsActiveAt(this Auditable auditable, DateTime date)
        {
            // An item is active if it was not created after date, and then either it was never
            // archived and not deleted before date, or it was archived at or after date. A missing
            // CreatedDate counts as created, because a null comparison is false. Example: created
            // day 1 and deleted day 10, day 5 is active and day 12 is not. If it was also archived
            // on day 8, day 9 is inactive, since a set ArchivedDate makes the deleted date
            // irrelevant.
            return !(auditable.CreatedDate > date) &&
                   ((auditable.ArchivedDate == null && (!auditable.DeletedDate.HasValue || auditable.DeletedDate.GetValueOrDefault() >= date))
                    || (auditable.ArchivedDate >= date));
        }
    }
}
