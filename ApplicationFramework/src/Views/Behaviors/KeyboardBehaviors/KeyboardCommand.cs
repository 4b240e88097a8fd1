/*
 * Adds attached properties that let markup hook commands and upper-casing onto keyboard input of
 * controls and text boxes. Each public property's change callback looks up or lazily creates one
 * helper object per element, keeps it in a private attached property, and hands the new value to
 * it. An Enter command works on any Control, while KeyUp, CommandParameter and UpperCase take
 * effect only on a TextBox; on other elements the value is stored but no helper is made.
 */
using System;
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using velneNex.Umbrella.Views.Commands;

namespace ApplicationFramework.Views.Behaviors.KeyboardBehaviors
{
    public static class KeyboardCommand
    {
        /// <summary>
        /// Registered as bool without a default value, so it starts false and the callback runs
        /// only when a different value arrives; setting true the first time creates the upper-case
        /// helper.
        /// </summary>
        public static readonly DependencyProperty UpperCaseProperty =
            DependencyProperty.RegisterAttached(
                "UpperCase",
                typeof(bool),
                typeof(KeyboardCommand),
                new PropertyMetadata(OnSetUpperCallback));

        /// <summary>
        /// Registered under the name "Command" although its accessors are SetKeyUp and GetKeyUp;
        /// its callback sets the Command of the text box's KeyUpCommandBehavior.
        /// </summary>
        public static readonly DependencyProperty KeyUpProperty =
            DependencyProperty.RegisterAttached(
                "Command",
                typeof(ICommand),
                typeof(KeyboardCommand),
                new PropertyMetadata(OnSetCommandCallback));


        /// <summary>
        /// Holds the single KeyUpCommandBehavior of a text box; KeyUp and CommandParameter share
        /// it, so whichever is set first creates it and the other reuses it, making their order
        /// irrelevant.
        /// </summary>
        private static readonly DependencyProperty KeyUpCommandBehaviorProperty =
              DependencyProperty.RegisterAttached(
              "KeyUpCommandBehavior",
              typeof(KeyUpCommandBehavior),
              typeof(KeyboardCommand),
              null);

        private static readonly DependencyProperty KeyUpUpperCaseBehaviorProperty =
              DependencyProperty.RegisterAttached(
              "KeyUpUpperCaseBehavior",
              typeof(KeyUpUpperCaseBehavior),
              typeof(KeyboardCommand),
              null);

        /// <summary>
        /// Typed object, so any value, including null, is passed on unchanged as the key-up
        /// command's parameter.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty =
        DependencyProperty.RegisterAttached(
            "CommandParameter", typeof(object),
            typeof(KeyboardCommand),
            new PropertyMetadata(OnSetCommandParameterCallback));

        public static readonly DependencyProperty EnterProperty =
       DependencyProperty.RegisterAttached("Enter", typeof(ICommand),
       typeof(KeyboardCommand), new PropertyMetadata(OnSetEnterCommandCallback));

        /// <summary>
        /// Kept apart from the key-up cache, so a TextBox using both Enter and KeyUp carries two
        /// distinct helper objects.
        /// </summary>
        private static readonly DependencyProperty EnterCommandBehaviorProperty =
            DependencyProperty.RegisterAttached("EnterCommandBehavior", typeof(KeyboardEnterCommandBehavior),
            typeof(KeyboardCommand), null);

        public static void SetEnter(Control control, ICommand command)
        {
            control.SetValue(EnterProperty, command);
        }

        /// <summary>
        /// The as-cast yields null when nothing has been set.
        /// </summary>
        public static ICommand GetEnter(Control Control)
        {
            return Control.GetValue(EnterProperty) as ICommand;
        }

        public static void SetKeyUp(TextBox textbox, ICommand command)
        {
            textbox.SetValue(KeyUpProperty, command);
        }

        public static ICommand GetKeyUp(TextBox textbox)
        {
            return textbox.GetValue(KeyUpProperty) as ICommand;
        }

        public static void SetCommandParameter(TextBox textbox, object parameter)
        {
            textbox.SetValue(CommandParameterProperty, parameter);
        }

        public static object GetCommandParameter(TextBox textbox)
        {
            return textbox.GetValue(CommandParameterProperty);
        }


        /// <summary>
        /// The value should be a bool or a string Parse accepts, such as "True". Anything else
        /// throws when set.
        /// </summary>
        public static void SetUpperCase(TextBox textbox, object parameter)
        {
            textbox.SetValue(UpperCaseProperty, parameter is string ? (object)Boolean.Parse((string)parameter) : parameter);
        }

        public static object GetUpperCase(TextBox textbox)
        {
            return textbox.GetValue(UpperCaseProperty);
        }

        private static void OnSetEnterCommandCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Typing the local as Control makes the Control overload of GetOrCreateBehavior run
            // even when the element is a TextBox.
            var control = dependencyObject as Control;
            if (control != null)
            {
                var behavior = GetOrCreateBehavior(control);
                // Clearing the property passes null here; the helper itself stays stored on the
                // control.
                behavior.Command = e.NewValue as ICommand;
            }
        }

        private static KeyboardEnterCommandBehavior GetOrCreateBehavior(Control control)
        {
            // A missing entry reads back as null, which triggers creation; later calls return the
            // same instance.
            var behavior = control.GetValue(EnterCommandBehaviorProperty) as KeyboardEnterCommandBehavior;
            if (behavior == null)
            {
                behavior = new KeyboardEnterCommandBehavior(control);
                control.SetValue(EnterCommandBehaviorProperty, behavior);
            }

            return behavior;
        }

        private static void OnSetCommandCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            TextBox textbox = dependencyObject as TextBox;
            if (textbox != null)
            {
                // With a TextBox argument, overload resolution picks the TextBox version, which
                // uses the key-up cache rather than the Enter one.
                KeyUpCommandBehavior behavior = GetOrCreateBehavior(textbox);
                behavior.Command = e.NewValue as ICommand;
            }
        }

        private static void OnSetUpperCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            TextBox textbox = dependencyObject as TextBox;
            if (textbox != null)
            {
                KeyUpUpperCaseBehavior behavior = GetOrCreateUpperCaseBehavior(textbox);
                // The stored value is a boxed bool, whose ToString gives "True" or "False", and
                // Parse reads that back, e.g. true becomes "True" and then true again.
                behavior.IsUpperCase = Boolean.Parse(e.NewValue.ToString());
            }
        }

        private static void OnSetCommandParameterCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            TextBox textbox = dependencyObject as TextBox;
            if (textbox != null)
            {
                KeyUpCommandBehavior behavior = GetOrCreateBehavior(textbox);
                // Stored before or after the command is set, since both live on the same helper
                // object.
                behavior.CommandParameter = e.NewValue;
            }
        }

        private static KeyUpCommandBehavior GetOrCreateBehavior(TextBox textbox)
        {
            KeyUpCommandBehavior behavior = textbox.GetValue(KeyUpCommandBehaviorProperty) as KeyUpCommandBehavior;
            if (behavior == null)
            {
                behavior = new KeyUpCommandBehavior(textbox);
                textbox.SetValue(KeyUpCommandBehaviorProperty, behavior);
            }

            return behavior;
        }

        private static KeyUpUpperCaseBehavior GetOrCreateUpperCaseBehavior(TextBox textbox)
        {
            KeyUpUpperCaseBehavior behavior = textbox.GetValue(KeyUpUpperCaseBehaviorProperty) as KeyUpUpperCaseBehavior;
            if (behavior == null)
            {
                behavior = new KeyUpUpperCaseBehavior(textbox);
                textbox.SetValue(KeyUpUpperCaseBehaviorProperty, behavior);
            }

            return behavior;
        }
    }
}
