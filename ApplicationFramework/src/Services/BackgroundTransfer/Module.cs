/*
 * Yields the data-access configuration types that background transfer persistence uses, in a fixed
 * order.
 */
using System;
using System.Collections.Generic;
using ApplicationFramework.Services.BackgroundTransfer.PersistentService;

namespace ApplicationFramework.Services.BackgroundTransfer
{
    public static class Module
    {
        public static IEnumerable<Type> GetDalConfigurations()
        {
            // Each new enumeration restarts the iterator and yields all four types again.
            yield return typeof (PersistentBackgroundTransferItemConfiguration);
            yield return typeof(FileStreamProviderConfiguration);
            yield return typeof (ParameteredMultiPartStreamProviderConfiguration);
            yield return typeof(PersistentBackgroundTransferExtraDataConfiguration);
        }
    }
}
