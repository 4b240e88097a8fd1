/*
 * Records which named scheduler a piece of work runs on and the context that scheduled it, so
 * contexts link back to the first scheduler. Each new context pushes itself onto a stack kept per
 * thread, Current returns the top of that stack, and Dispose pops it. Contexts therefore need to
 * be disposed on the thread that created them and in reverse order of creation.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Patterns.Sources;

#endregion

namespace velneNex.Umbrella.Services.Concurrency.Profiling
{
  public class SchedulerContext : IDisposable
  {
    /// <summary>
    /// Each thread gets its own stack, so contexts on one thread never show up as Current on
    /// another.
    /// </summary>
    private static readonly ThreadLocalSource<Stack<SchedulerContext>> _stack =
      new ThreadLocalSource<Stack<SchedulerContext>>();

    public SchedulerContext( SchedulerContext origin, INamedScheduler scheduler, StackTrace callstack = null )
    {
      Origin = origin;
      Scheduler = scheduler;
      CallStack = callstack == null ? null : callstack.ToString();

      // The thread's stack is created lazily the first time that thread uses it.
      CheckStack();
      _stack.Value.Push( this );
    }

    public static SchedulerContext Current
    {
      get
      {
        CheckStack();
        return _stack.Value.Any() ? _stack.Value.Peek() : null;
      }
    }

    private static void CheckStack()
    {
      if ( _stack.Value == null )
        _stack.Value = new Stack< SchedulerContext >();
    }

    #region IDisposable Members

    public INamedScheduler Scheduler { get; private set; }

    public SchedulerContext Origin { get; private set; }

    public string CallStack { get; private set; }

    public void Dispose()
    {
      // Pops whatever is on top, which is this context only if inner contexts were disposed first.
      _stack.Value.Pop();
    }

    #endregion

    public override string ToString()
    {
      // Renders the chain recursively through Origin, for example "[A]=>[B]" for B scheduled from
      // A.
      return Origin == null ? "[" + Scheduler.GetFullName() + "]" : Origin + "=>[" + Scheduler.GetFullName() + "]";
    }
  }
}
