/*
 * Declares a service contract whose only operation is a parameterless Refresh.
 */
namespace velneNex.Umbrella.DAL
{
	public interface IDatabaseService
	{
		void Refresh();
	}
}
