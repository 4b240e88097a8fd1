/*
 * All public overloads funnel into one private Execute. It hands AsyncValue.DeferredStart a
 * function that creates a unit of work of the chosen mode on the given scheduler, resolves
 * IRepository<T> from that unit's service locator, runs the caller's code, completes the unit only
 * for non-Read modes and disposes it. Overloads that take an Action are adapted to Unit-returning
 * functions. ReadWrite is the default mode. ExecuteQuery uses Read and passes the function the
 * repository's Query().
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using velneNex.Umbrella;

namespace ApplicationFramework.DAL
{
    /// <summary>
    /// Runs work on one repository in its own unit of work on the given scheduler. Units opened
    /// for writing are completed when the work returns; a failure leaves them uncompleted.
    /// </summary>
    public static class UnitOfWorkFactoryExtensions
    {
        public static IAsyncValue<Unit> Execute<T>(this IUnitOfWorkFactory unitOfWorkFactory, Action<IRepository<T>> action, IScheduler scheduler)
            where T : class
        {
            // No mode given means ReadWrite, so the unit is completed after the action.
            return unitOfWorkFactory.Execute(WorkMode.ReadWrite, action, scheduler);
        }

        public static IAsyncValue<Unit> Execute<T>(this IUnitOfWorkFactory unitOfWorkFactory, WorkMode mode, Action<IRepository<T>> action, IScheduler scheduler)
            where T : class
        {
            // Wraps the action into a function returning Unit.Default, so the action and function
            // paths share one implementation.
            return unitOfWorkFactory.Execute<T, Unit>(mode, repository =>
                                                            {
                                                                action(repository);
                                                                return Unit.Default;
                                                            }, scheduler);
        }

        public static IAsyncValue<TResult> Execute<T, TResult>(this IUnitOfWorkFactory unitOfWorkFactory, Func<IRepository<T>, TResult> function, IScheduler scheduler)
            where T : class
        {
            return unitOfWorkFactory.Execute(WorkMode.ReadWrite, function, scheduler);
        }

        /// <summary>
        /// Read-only: the query runs in a Read unit of work, which is never completed.
        /// </summary>
        public static IAsyncValue<TResult> ExecuteQuery<T, TResult>(this IUnitOfWorkFactory unitOfWorkFactory, Func<IQueryable<T>, TResult> query, IScheduler scheduler)
            where T : class
        {
            // The function's result is returned after the unit of work has been disposed, so
            // anything that still reads through the query later runs after that disposal.
            return unitOfWorkFactory.Execute<T, TResult>(WorkMode.Read, repository => query(repository.Query()), scheduler);
        }

        private static IAsyncValue<TResult> Execute<T, TResult>(this IUnitOfWorkFactory unitOfWorkFactory, WorkMode mode, Func<IRepository<T>, TResult> function, IScheduler scheduler)
            where T : class
        {
            return AsyncValue.DeferredStart(() =>
                                            {
                                                // The using disposes the unit even when the function
                                                // throws. Complete is skipped in that case, so
                                                // failed writes are not completed.
                                                using (var unitOfWork = unitOfWorkFactory.Create(mode))
                                                {
                                                    var result = function(unitOfWork.ServiceLocator.GetInstance<IRepository<T>>());
                                                    // Every mode except Read is completed, including any
                                                    // mode added later.
                                                    if (mode != WorkMode.Read)
                                                        unitOfWork.Complete();
                                                    return result;
                                                }
                                            }, scheduler);
        }
    }
}
