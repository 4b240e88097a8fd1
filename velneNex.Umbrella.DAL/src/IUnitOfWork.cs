/*
 * A disposable unit of work that also provides a service locator, with a settable completion flag
 * and Flush.
 */
using System;
namespace velneNex.Umbrella.DAL
{
	public interface IUnitOfWork : IDisposable, IServiceLocatorProvider
	{
		/// <summary>
		/// UnitOfWorkFactoryExtensions.Write sets this to true before disposal, and Read never sets
		/// it.
		/// </summary>
		bool IsCompleted
		{
			get;
			set;
		}
		void Flush();
	}
}
