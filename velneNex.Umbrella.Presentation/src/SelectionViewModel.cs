/*
 * Wraps a model with a bindable selection flag and group name, both stored through SetValue so
 * changes notify bindings.
 */
namespace velneNex.Umbrella.Presentation
{
	public class SelectionViewModel<T> : ViewModel<T>
	{
		private bool isSelected;
		private string groupName;

		public bool IsSelected
		{
			get
			{
				return isSelected;
			}
			set
			{
				SetValue(() => IsSelected, ref isSelected, value);
			}
		}

		public string GroupName
		{
			get
			{
				return groupName;
			}
			set
			{
				SetValue(() => GroupName, ref groupName, value);
			}
		}
	}
}
