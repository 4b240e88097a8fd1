/*
 * Backs the storage popup with a view model whose values live in the base class's keyed store,
 * plus NamedCommand, which wraps each supplied NamedAction as a command. The actions are held
 * until Commands is first read. They are then turned into commands that run the action and
 * afterwards call Complete, so any button ends the popup. When no fill percentage has been stored,
 * one is derived from MbUsed and MbAllowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Windows.Media;
using ApplicationFramework.Contracts.Messaging;
using velneNex.Umbrella;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation;
using DispatcherObject = System.Windows.Threading.DispatcherObject;
using Unit = System.Reactive.Unit;
using velneNex.Umbrella.Presentation.Light;

namespace ApplicationFramework.Services.Messaging.StoragePopup
{
  public class StoragePopupViewModel : MessagingViewModelBase
  {
    private readonly NamedAction[] _namedActions;

    public StoragePopupViewModel(params NamedAction[] namedActions)
    {
      _namedActions = namedActions;
    }

    public string PopupTitle
    {
      get { return GetValue<string>("PopupTitle"); }
      set { SetValue("PopupTitle", value); }
    }

    public string PopupText
    {
      get { return GetValue<string>("PopupText"); }
      set { SetValue("PopupText", value); }
    }

    public double ProgressBarFillPercentage
    {
      // Getter and setter share the FillPercentage key. With nothing stored, the factory computes
      // the value from the current MbUsed and MbAllowed, e.g. 250 of 1000 gives 25.
      get { return GetValue<double>("FillPercentage", ()=>GeneratePercentage(MbUsed,MbAllowed)); }
      set { SetValue("FillPercentage", value); }
    }

    public long MbAllowed
    {
      get { return GetValue<long>("MbAllowed"); }
      set { SetValue("MbAllowed", value); }
    }

    public long MbUsed
    {
      get { return GetValue<long>("MbUsed"); }
      set { SetValue("MbUsed", value); }
    }

    public string Title
    {
      get { return GetValue<string>("Title"); }
      set { SetValue("Title", value); }
    }

    public ImageSource TitleIcon
    {
      get { return GetValue<ImageSource>("TitleIcon"); }
      set { SetValue("TitleIcon", value); }
    }

    public ImageSource PopupIconSource
    {
      get { return GetValue<ImageSource>("PopupIconSource"); }
      set { SetValue("PopupIconSource", value); }
    }

    public List<NamedCommand> Commands
    {
      get
      {
        return GetValue(
          "Commands",
          () =>
          {
            // do not use CommandLazyBuilder here. Commands must be created on the Dispatcher Thread
            // because a new AsyncCommandStore is created on the way (see AsyncCommandStore.Create)
            // which in turn created some events and must be done on the Dispatcher Thread.
            var builder = this.CommandProvider();
            // Each action becomes one NamedCommand, in the order passed. Its completion callback
            // calls Complete on the dispatcher scheduler once the action has run.
            return _namedActions.Select(namedAction => new NamedCommand(namedAction.ActionName, namedAction.Action,() => Complete (),builder,DispatcherScheduler)).ToList();
          }
          );
      }
      set { SetValue("Commands", value); }
    }

    public double GeneratePercentage(long mbUsed, long mbAllowed)
    {
      // Math.Round uses banker's rounding, so 125 of 1000 gives 12.5 and rounds to 12, while 135
      // gives 13.5 and rounds to 14.
      return System.Math.Round(100d * mbUsed / mbAllowed);
    }
  }

  public class NamedCommand
  {
    /// <summary>
    /// Scheduler that runs the completion callback after the action; the view model passes its
    /// dispatcher scheduler.
    /// </summary>
    private readonly IScheduler _callbackScheduler;

    public NamedCommand(string name, IAsyncValue<Unit> action, Action callback, CommandProvider2 builder, IScheduler callbackScheduler)
    {
      Name = name;

      // Name and this field are both set before CreateCommand, which uses Name as the command's
      // key and reads this field in the callback.
      _callbackScheduler = callbackScheduler;

      Command = CreateCommand(action, callback, builder);
    }

    private System.Windows.Input.ICommand CreateCommand(IAsyncValue<Unit> action, Action callback, CommandProvider2 builder)
    {
      // Execute runs the given action, Callback schedules the completion on _callbackScheduler
      // instead of running it inline, and errors are written to the log.
      return builder.GetAsync<Unit>(
        Name,
        b => b.Execute(_ => action)
               .Callback(_ => _callbackScheduler.Schedule(callback))
               .Error(err => this.Log().Error("Error while executing command", err))
        );
    }

    public string Name { get; set; }
    public System.Windows.Input.ICommand Command { get; private set; }
  }
}
