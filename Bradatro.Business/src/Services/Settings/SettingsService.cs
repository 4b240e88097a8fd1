/*
 * Keeps named application settings as strings in the data store and exposes them as typed
 * observable streams. A read emits the stored value, or computes a default, saves it and then
 * emits it. It then keeps emitting whatever later SetValue calls through this same instance save
 * under that name. The shared _updates subject links writers to live readers. Values are written
 * and parsed with the invariant culture so they survive the round trip.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using Bradatro.DAL;
using Bradatro.DAL.Entities;
using Bradatro.Business.Services.Contracts;
using ApplicationFramework.DAL;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using System.Reflection;

namespace Bradatro.Business.Services.Settings
{

    public class SettingsService :
        ISettingsService
    {
        private readonly ISchedulers _schedulers;
        private readonly IUnitOfWorkFactory _unitOfWorkFactory;

        /// <summary>
        /// Every SetValue pushes the saved entity here, and each GetValue stream filters it by
        /// name. Changes made through this instance therefore reach readers that are already
        /// subscribed.
        /// </summary>
        private readonly Subject<ApplicationSetting> _updates = new Subject<ApplicationSetting>();

        public SettingsService(ISchedulers schedulers, IUnitOfWorkFactory unitOfWorkFactory)
        {
            _schedulers = schedulers;
            _unitOfWorkFactory = unitOfWorkFactory;
        }

        /// <summary>
        /// Wraps a synchronous default in an already-available async value so that both overloads
        /// share one code path.
        /// </summary>
        public IObservable<T> GetValue<T>(string name, Func<T> defaultSelector)
        {
            return GetValue(name, () => AsyncValue.Return(defaultSelector()));
        }

        /// <summary>
        /// Merges two sources: a one-time lookup of the stored row, and the live update feed for
        /// this name. Item1 of the tuple records whether a row existed. Parsing uses the invariant
        /// culture to match SetValue; for example, 1.5 is stored as "1.5" rather than "1,5".
        /// </summary>
        public IObservable<T> GetValue<T>(string name, Func<IAsyncValue<T>> defaultSelector)
        {
            return Observable.Merge(
                _unitOfWorkFactory
                    .ExecuteQuery<ApplicationSetting, ApplicationSetting>(q => q.FirstOrDefault(s => s.Name == name), _schedulers.ThreadPool)
                    .Select(result =>
                            result == null
                                ? Tuple.Create(false, defaultSelector.SelectOrDefault(a => a(), AsyncValue.Return(default(T))))
                                : Tuple.Create(true, AsyncValue.Return(result.Value.Conversion().To<T>(CultureInfo.InvariantCulture))))
                    .AsAsyncValue()
                    .SelectValue(v =>
                    {
                        // The row exists, so its converted value passes through without any write.
                        if (v.Item1)
                        {
                            return v.Item2;
                        }
                        // The row is missing, so the default is saved first, which lets later
                        // reads find it. The value is emitted only after SetValue yields, and that
                        // save also reaches _updates.
                        return v.Item2
                            .SelectMany(value =>
                                    SetValue(name, value)
                                        .Select(_ => value))
                            .AsAsyncValue();
                    }),
                _updates
                    .Where(u => u.Name == name)
                    .Select(u => u.Value.Conversion().To<T>(CultureInfo.InvariantCulture)),
            _schedulers.ThreadPool);
        }

        /// <summary>
        /// Upserts by name: it adds a new row if none matches, otherwise it overwrites Value.
        /// Either way the value is stored as an invariant-culture string.
        /// </summary>
        public IAsyncValue<Unit> SetValue<T>(string name, T value)
        {
            return _unitOfWorkFactory
                    .Execute<ApplicationSetting, ApplicationSetting>(r =>
                    {
                        var setting = r.Query().FirstOrDefault(a => a.Name == name);

                        if (setting == null)
                        {
                            setting = new ApplicationSetting
                                      {
                                          Name = name,
                                          Value = System.Convert.ToString(value, CultureInfo.InvariantCulture),
                                      };

                            r.Add(setting);
                        }
                        else
                        {
                            setting.Value = System.Convert.ToString(value, CultureInfo.InvariantCulture);
                        }

                        return setting;
                    }, _schedulers.ThreadPool)
                    .Do(setting =>
                        {
                            // Runs only once Execute yields the saved setting, so subscribers see
                            // the value that went to the store.
                            _updates.OnNext(setting);
                            _log.DebugFormat("Settings: SetValue [{0}] to [{1}]", name, setting.Value);
                        })
                    .SelectUnit()
                    .AsAsyncValue();
        }

        public void Dispose()
        {
            _updates.Dispose();
        }

        /// <summary>
        /// Blocks until the stream's first value arrives. If the setting is missing, false is saved
        /// and returned.
        /// </summary>
        public bool IsMyPicturesBackupOptedOut()
        {
            var myPicturesBackupOptOutObservable = GetValue("SynchronizationService.AutoPopulateMyPicturesOptOut", () => false);
            return myPicturesBackupOptOutObservable.FirstOrDefault();
        }

        public bool HasGoneThroughIntroFlow()
        {
            var introFlowObservable = GetValue("FirstUx.HasGoneThroughIntroFlow", () => false);

            return introFlowObservable.FirstOrDefault();
        }

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
