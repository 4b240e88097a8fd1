/*
 * Shows either a text box or a password box from its template, depending on the Type of a
 * PromptViewModel data context, and focuses the visible one. Update runs on Loaded and after the
 * template is applied. It does nothing until both template parts and the view model are present.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using velneNex.Umbrella.Presentation.Messaging.Prompt;

namespace velneNex.Umbrella.Views.Messaging.Prompt
{
	[TemplatePart( Name = PasswordBoxName, Type = typeof( PasswordBox )) ]
	[TemplatePart( Name = TextBoxName, Type = typeof( TextBox)) ]
	public class PromptControl : Control
	{
		private const string PasswordBoxName = "PART_PasswordBox";
		private const string TextBoxName = "PART_TextBox";

		public PromptControl()
		{
			// Lets the theme style for PromptControl supply the template that holds the two named
			// parts.
			DefaultStyleKey = typeof (PromptControl);
			Loaded += ( (snd, e) => Update() );
		}

		private TextBox _textBox;
		private PasswordBox _passwordBox;

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			_textBox = GetTemplateChild(TextBoxName) as TextBox;
			_passwordBox = GetTemplateChild(PasswordBoxName) as PasswordBox;

			Update();
		}

		PromptViewModel ViewModel
		{
			get { return DataContext as PromptViewModel; }
		}

		void Update()
		{
			PromptViewModel viewModel = ViewModel;
			if (viewModel == null || _textBox == null || _passwordBox == null)
			{
				return;
			}

            if (viewModel.Type == PromptViewModel.PromptType.Password)
            {
                // Hidden, unlike Collapsed, keeps the hidden box's layout space.
                _textBox.Visibility = Visibility.Hidden;
                _passwordBox.Visibility = Visibility.Visible;
                _passwordBox.Focus();
            }
            else
            {
                _textBox.Visibility = Visibility.Visible;
                _passwordBox.Visibility = Visibility.Hidden;

                _textBox.InputScope = GetScope(viewModel.Type);
                _textBox.Focus();
            }
		}

		InputScope GetScope(PromptViewModel.PromptType type)
		{
			var inputScope = new InputScope();

            // Only Text adds a scope name; other types get an empty InputScope.
            switch (type)
			{
                case PromptViewModel.PromptType.Text:
					inputScope.Names.Add(InputScopeNameValue.Default);
					break;
			}

			return inputScope;
		}

	}
}
