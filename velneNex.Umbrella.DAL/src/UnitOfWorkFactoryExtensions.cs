/*
 * Helpers that run an action inside a unit of work created by the factory and dispose the unit
 * when the action ends.
 */
using System;
namespace velneNex.Umbrella.DAL
{
	public static class UnitOfWorkFactoryExtensions
	{
		public static void Write(this IUnitOfWorkFactory factory, Action action)
		{
			using (IUnitOfWork unitOfWork = factory.Create(WorkMode.ReadWrite))
			{
				// If the action throws, IsCompleted is still unset when the unit is disposed.
				action();
				unitOfWork.IsCompleted = true;
			}
		}
		public static void Read(this IUnitOfWorkFactory factory, Action action)
		{
			// Read never marks the unit completed.
			using (IUnitOfWork unitOfWork = factory.Create(WorkMode.Read))
			{
				action();
			}
		}
	}
}
