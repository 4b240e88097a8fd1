/*
 * Byte flags in which Default and Immediately alias StartLoaded and RestartOnLoad aliases
 * ResubscribeOnLoadEvenIfCompleted, so values combine bitwise.
 */
using System;

namespace velneNex.Umbrella.Views.Extensions
{
    [Flags]
    public enum SubscribeToElementOptions : byte
    {
        None = 0b0,
        StartLoaded = 0b1,
        Default = StartLoaded,
        ResubscribeOnLoadEvenIfCompleted = 0b10,
        Immediately = StartLoaded,
        RestartOnLoad = ResubscribeOnLoadEvenIfCompleted,
    }
}
