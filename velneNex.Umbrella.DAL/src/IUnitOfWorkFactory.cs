/*
 * Creates units of work for a WorkMode, and the isolation level may be left null.
 */
using System.Data;
namespace velneNex.Umbrella.DAL
{
	public interface IUnitOfWorkFactory
	{
		bool CanComplete
		{
			get;
			set;
		}
		IUnitOfWork Create(WorkMode mode, IsolationLevel? isolationLevel = null);
	}
}
