/*
 * Localizes an attached property by looking up the descriptor's property name in a fixed table,
 * which holds one entry mapping "@Tooltip" to the tooltip property.
 */
using System;
using System.Collections.Generic;
using System.Xaml;
using System.Windows.Controls;
using System.Windows;

using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Views.Localization
{
    internal class AttachedPropertyLocalizationDescriptor : LocalizationValueDesciptor
    {
        private Dictionary<string, DependencyProperty> knownPropertyRegistry =
            new Dictionary<string, DependencyProperty>
            {
                { "@Tooltip", ToolTipService.ToolTipProperty }
            };

        internal override bool InnerInit()
        {
            // Init succeeds only for names in the table. The indexer used below throws for unknown
            // names, so callers should use the descriptor only after Init returned true.
            return knownPropertyRegistry.ContainsKey(PropertyName);
        }
        internal override void InnerSetValue(string value)
        {
            Target.SetValue(knownPropertyRegistry[PropertyName], value);
        }
        [Obsolete]
        public override string GetValue()
        {
            return Target.GetValue(knownPropertyRegistry[PropertyName])
                .SelectOrDefault(value => value.ToString());
        }
    }
}
