/*
 * Marks a bindable object Modified whenever a bound value changes, before the base change handling
 * runs.
 */
using velneNex.Umbrella.Binding;

namespace velneNex.Umbrella.Entities
{
    public abstract class Component : Bindable
    {
        private DataStatus status;

        public virtual DataStatus Status
        {
            get
            {
                // Unchanged is never reported outward; callers see Transient instead.
                return status == DataStatus.Unchanged ? DataStatus.Transient : status;
            }
        }

        protected override void OnValueChanged()
        {
            status = DataStatus.Modified;
            base.OnValueChanged();
        }
    }
}
