/*
 * Adjusts component conversion for a unit of work. A component's data status is read from the
 * component itself, with Unedited for objects that are not a Component. Data whose value is null
 * gives the default component without calling the base factory.
 */
namespace velneNex.Umbrella.Client.Data.Mapping
{
    using Entities;
    using Loading;
    using velneNex.Umbrella.Data.Mapping;
    using velneNex.Umbrella.Data.Contract;

    public class UnitOfWorkComponentDataConverter : ComponentDataConverter
    {
        protected override DataStatus GetStatus<TComponent>(TComponent component)
        {
            var unitOfWorkComponent = component as Component;
            return unitOfWorkComponent != null ? unitOfWorkComponent.Status : DataStatus.Unedited;
        }

        protected override TComponent CreateComponent<TComponent, TData>(ComponentData<TData> data)
        {
            if (data.Value == null)
            {
                return default(TComponent);
            }

            return base.CreateComponent<TComponent, TData>(data);
        }
    }
}
