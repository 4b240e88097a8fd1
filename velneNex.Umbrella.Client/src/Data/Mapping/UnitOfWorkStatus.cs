/*
 * Decides whether outgoing data is Added, Edited or Unedited by comparing it with the previous
 * data stored under the same key in the unit-of-work cache. The two-argument GetStatus checks in a
 * fixed order, namely key, scalars, nested components, collections and references, and stops at
 * the first change. Nested components and references are compared through GetNullableStatus, which
 * uses a child's own status when it is set and otherwise recurses into its component properties.
 */
namespace velneNex.Umbrella.Client.Data.Mapping
{
    using System;
    using velneNex.Umbrella.Data.Contract;
    using global::Unity;
    using velneNex.Umbrella.Data.Mapping;

    public class UnitOfWorkStatus
    {
        #region Dependencies

        [Dependency]
        public IUnitOfWorkCache Cache { get; set; }

        #endregion Dependencies

        public virtual DataStatus GetStatus(ComponentData data)
        {
            // Data with no value has nothing to send, so it is Unedited even if it is new.
            var value = data.GetValue<object>();
            if (value == null)
            {
                return DataStatus.Unedited;
            }

            var key = data.GetKey();
            // Data without a key was never stored, so it counts as Added without any comparison.
            if (key == null)
            {
                return DataStatus.Added;
            }

            // A key not found in the cache gives null previous data. The key check then reports
            // Edited, or Added when data.Status is already Added.
            var previousData = this.Cache.FindData(key.Id);

            return this.GetStatus(data, previousData);
        }

        public virtual DataStatus GetStatus(ComponentData data, ComponentData previousData)
        {
            // object.Equals matches the same instance and two nulls, and otherwise uses the data
            // type's own Equals.
            if (object.Equals(data, previousData))
            {
                return DataStatus.Unedited;
            }

            // An Added or Edited result from the key check is final; Unedited falls through to the
            // content checks.
            var status = this.GetKeyStatus(data, previousData);

            if (status == DataStatus.Edited || status == DataStatus.Added)
            {
                return status;
            }

            status = GetScalarStatus(data, previousData);

            if (status == DataStatus.Edited)
            {
                return status;
            }

            status = GetComponentStatus(data, previousData);

            if (status == DataStatus.Edited)
            {
                return status;
            }

            status = this.GetCollectionStatus(data, previousData);

            if (status == DataStatus.Edited)
            {
                return status;
            }

            status = this.GetReferenceStatus(data, previousData);

            if (status == DataStatus.Edited)
            {
                return status;
            }

            return DataStatus.Unedited;
        }

        protected virtual DataStatus GetKeyStatus(ComponentData data, ComponentData previousData)
        {
            var value = data.GetValue<object>();
            var previousValue = previousData != null ? previousData.GetValue<object>() : null;

            // Equal values, including two nulls, count as Unedited.
            if (object.Equals(value, previousValue))
            {
                return DataStatus.Unedited;
            }

            // When exactly one side is null, a value appeared or vanished: the data's own Added
            // status is kept, and anything else is Edited. Two different non-null values return
            // Unedited here and are left to the later checks.
            if (value == null || previousValue == null)
            {
                if (data.Status == DataStatus.Added)
                {
                    return DataStatus.Added;
                }

                return DataStatus.Edited;
            }

            return DataStatus.Unedited;
        }

        protected virtual DataStatus GetScalarStatus(ComponentData data, ComponentData previousData)
        {
            var value = data.GetValue<object>();
            if (value != null)
            {
                var previousValue = previousData != null ? previousData.GetValue<object>() : null;
                foreach (var scalarDescriptor in PropertyProvider.GetScalarProperties<object>(value))
                {
                    var scalarValue = scalarDescriptor.GetValue(value);
                    // With no previous value, each scalar is compared with null, so any non-null
                    // scalar makes the data Edited.
                    var previousScalarValue = previousValue != null ? scalarDescriptor.GetValue(previousValue) : null;

                    // The first scalar that differs decides. Object.Equals compares boxed
                    // primitives and strings by value.
                    if (!Object.Equals(scalarValue, previousScalarValue))
                    {
                        return DataStatus.Edited;
                    }
                }
            }

            return DataStatus.Unedited;
        }

        protected virtual DataStatus GetComponentStatus(ComponentData data, ComponentData previousData)
        {
            var value = data.GetValue<object>();
            if (value != null)
            {
                var previousValue = previousData != null ? previousData.GetValue<object>() : null;

                foreach (var componentDescriptor in PropertyProvider.GetComponentProperties<object>(value))
                {
                    var propertyData = (ComponentData)componentDescriptor.GetValue(value);

                    var previousPropertyData = previousValue != null ? (ComponentData)componentDescriptor.GetValue(previousValue) : null;

                    var status = GetNullableStatus(propertyData, previousPropertyData);

                    // Any child status other than Unedited, including Added, makes the parent
                    // Edited.
                    if (status != DataStatus.Unedited)
                    {
                        return DataStatus.Edited;
                    }
                }
            }

            return DataStatus.Unedited;
        }

        protected virtual DataStatus GetReferenceStatus(ComponentData data, ComponentData previousData)
        {
            var value = data.GetValue<object>();
            if (value != null)
            {
                var previousValue = previousData != null ? previousData.GetValue<object>() : null;

                foreach (var referenceDescriptor in PropertyProvider.GetReferenceProperties<object>(value))
                {
                    var propertyData = (ComponentData)referenceDescriptor.GetValue(value);

                    var previousPropertyData = previousValue != null ? (ComponentData)referenceDescriptor.GetValue(previousValue) : null;

                    var status = GetNullableStatus(propertyData, previousPropertyData);

                    if (status != DataStatus.Unedited)
                    {
                        return DataStatus.Edited;
                    }
                }
            }

            return DataStatus.Unedited;
        }

        protected virtual DataStatus GetCollectionStatus(ComponentData data, ComponentData previousData)
        {
            var value = data.GetValue<object>();
            if (value != null)
            {
                foreach (var collectionDescriptor in PropertyProvider.GetCollectionProperties<object>(value))
                {
                    // Collections are not compared with the previous data: any non-empty array
                    // counts as Edited, and an empty or null one as Unedited. The cast expects
                    // collection properties to hold arrays.
                    var items = (Array)collectionDescriptor.GetValue(value);
                    if (items != null && items.Length > 0)
                    {
                        return DataStatus.Edited;
                    }
                }
            }

            return DataStatus.Unedited;
        }

        protected virtual DataStatus GetNullableStatus(ComponentData data, ComponentData previousData)
        {
            if (object.Equals(data, previousData))
            {
                return DataStatus.Unedited;
            }
            // A null child counts as Unedited, even when a previous child existed.
            if (data == null)
            {
                return DataStatus.Unedited;
            }

            // A child marked Unedited is checked further. With no previous child it counts as
            // Edited; otherwise only its nested component properties are compared, not its
            // scalars.
            if (data.Status == DataStatus.Unedited)
            {
                if (previousData == null)
                {
                    return DataStatus.Edited;
                }
                return this.GetComponentStatus(data, previousData);
            }

            // Any other preset status is returned unchanged, and the callers treat every status
            // except Unedited as a change.
            return data.Status;
        }
    }
}
