/*
 * Attaches localization to WPF objects through the attached Key property: each key change disposes
 * the object's previous LocalizationBehavior and stores a new one. That behavior parses the key
 * into descriptors and writes looked-up strings into the target. Key changes raised between Init
 * and the disposal of its handle are buffered and replayed in CompleteInit. A one-slot replay
 * subject carries refresh signals. It is seeded at type load and later fed by every culture change
 * from ICultureProvider. Strings come from ILocalizationResourceRegistry, which is resolved
 * through ServiceLocator on the first lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using velneNex.Umbrella.Async;
using System.Windows.Markup;
using CommonServiceLocator;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Presentation.Localization;

namespace velneNex.Umbrella.Views.Localization
{
	public static class Localization
	{
		private const RegexOptions LocalizationRegexOptions = RegexOptions.Compiled | RegexOptions.Singleline;
		
		private static IList<Tuple<DependencyObject, string>> __initEvents;

		public static IServiceLocator ServiceLocator { get; set; }
		

		private static IList<Tuple<DependencyObject, string>> InitEvents
		{
			get { return Lazy.Get(ref __initEvents, () => new List<Tuple<DependencyObject, string>>()); }
		}

		private static readonly ReplaySubject<Unit> __refresh;

		internal static IObservable<Unit> Refresh
		{
			get { return __refresh; }
		}

		static Localization()
		{
			// A buffer size of 1 with the immediate scheduler gives each new subscriber the latest
			// refresh synchronously, so a behavior created later applies its strings at once.
			__refresh = new ReplaySubject<Unit>(1, Scheduler.Immediate);

            Localization.LocalizationBehaviorProperty = DependencyProperty.RegisterAttached("LocalizationBehavior"
                , typeof(LocalizationBehavior), typeof(DependencyObject)
                , null
                );

			// Seeds the buffer so behaviors refresh before any culture provider is connected.
			__refresh.OnNext(Unit.Default);
		}

		/// <summary>
		/// Buffers key changes until the returned handle is disposed, which runs CompleteInit.
		/// </summary>
		public static IDisposable Init()
		{
			IDisposable initSubscription = KeyObservable
				.Subscribe(evt =>
				{
					InitEvents.Add(new Tuple<DependencyObject, string> {First = evt.Sender as DependencyObject, Second = evt.NewValue});
				},
				err => Log.Error(err));

			return Disposable.Create(() => CompleteInit(initSubscription));
		}

		private static void CompleteInit(IDisposable initSubscription)
		{
			// In design mode nothing is wired and the buffering subscription stays active.
			if (Designer.IsInDesignMode)
			{
				return;
			}

			if (ServiceLocator == null)
			{
				ServiceLocator = global::CommonServiceLocator.ServiceLocator.Current;
			}

			// The live handler is subscribed before the buffering subscription is disposed, so no
			// key change is lost between the two.
			KeyObservable
				.Subscribe(evt => OnKeyChanged(evt.Sender as DependencyObject, evt.NewValue),
				err => Log.Error(err));

			initSubscription.Dispose();

			if (__initEvents != null)
			{
				// Each replay has its own try block, so one failing target does not stop the rest.
				foreach (Tuple<DependencyObject, string> tuple in InitEvents)
				{
					try
					{
						OnKeyChanged(tuple.First, tuple.Second);
					}
					catch (Exception e)
					{
						Log.Error(e);
					}
				}

				__initEvents.Clear();
				__initEvents = null;
			}

            // From here every culture emission becomes a refresh signal for all behaviors.
            ServiceLocator.GetInstance<ICultureProvider>().CultureInfos.Select(_ => new Unit()).Subscribe(__refresh);
		}

        private static readonly DependencyPropertyObserver<string> KeyObserver = new DependencyPropertyObserver<string>();

		private static DependencyProperty LocalizationBehaviorProperty;

		/// <summary>
		/// Disposing the old behavior first ends its refresh subscription, so the replaced key
		/// stops writing into obj.
		/// </summary>
		private static void OnKeyChanged(DependencyObject obj, string newValue)
		{
			obj.GetValue(LocalizationBehaviorProperty).Maybe<LocalizationBehavior>(b => b.Dispose());
		    newValue.Maybe<string>(key =>
               {
                   obj.SetValue(LocalizationBehaviorProperty, new LocalizationBehavior(obj, key.ToString()));
               } );
		}

		public static readonly DependencyProperty KeyProperty = DependencyPropertyFactory.RegisterAttached<string>((Expression<Func<DependencyProperty>>) (() => KeyProperty),  null, KeyObserver );
        public static IObservable<DependencyPropertyChanged<string>> KeyObservable { get { return KeyObserver; } }


		/// <summary>
		/// Sets the key.
		/// </summary>
		/// <param name="obj">The object.</param>
		/// <param name="value">The value.</param>
		public static void SetKey(DependencyObject obj, string value)
		{
			obj.SetValue(KeyProperty, value);
		}

		/// <summary>
		/// Gets the key.
		/// </summary>
		/// <param name="obj">The object.</param>
		/// <returns></returns>
		public static string GetKey(DependencyObject obj)
		{
			return obj.GetValue(KeyProperty) as string;
		}

		private static ILocalizationResourceRegistry localizationResourceRegistry;

		private static ILocalizationResourceRegistry LocalizationResourceRegistry
		{
            get { return Lazy.Get(ref localizationResourceRegistry, () => ServiceLocator.GetInstance<ILocalizationResourceRegistry>()); }
		}

		/// <summary>
		/// A null lookup leaves the target unchanged; a leading '{}' is removed, so '{}{0} items'
		/// is written as '{0} items'.
		/// </summary>
		internal static void SetValue(LocalizationValueDesciptor descriptor)
		{
			string resource = LocalizationResourceRegistry.GetString(descriptor.Prefix, descriptor.ResourceName);
			if (resource != null)
			{
				if (resource.StartsWith("{}", StringComparison.Ordinal))
				{
					resource = resource.Substring(2);
				}

				descriptor.SetValue(resource);
			}
		}

		/// <summary>
		/// The key format is prefix/[property:]name[;sub;...]: 'Common/Text:Save;ToolTip' gives
		/// prefix 'Common', firstProperty 'Text', firstName 'Save' and properties 'ToolTip'; a code
		/// without a '/' does not match.
		/// </summary>
		static readonly Regex resourceCodeRegex = new Regex( 
            @"^(?<prefix>[^/]+)/((?<firstProperty>[^:;]+):)?(?<firstName>[^;]+);?(?<properties>.*)$"
            , RegexOptions.Compiled | RegexOptions.Singleline);

		/// <summary>
		/// A sub entry has the format property[:name]: 'ToolTip:SaveHint' gives property 'ToolTip'
		/// and name 'SaveHint'.
		/// </summary>
		static readonly Regex subResourceCodeRegex = new Regex( @"^(?<property>[^:]+)(:(?<name>.*))?$", RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// A name starting with '@' matches the first selector and gets an attached-property
        /// descriptor; any other name matches only the catch-all and gets a reflection-based one.
        /// </summary>
        private static Dictionary<Func<string, bool>, Func<LocalizationValueDesciptor>> descriptorSelectors = new Dictionary<Func<string, bool>, Func<LocalizationValueDesciptor>> {
															  { propertyName => propertyName.StartsWith("@", StringComparison.OrdinalIgnoreCase), () => new AttachedPropertyLocalizationDescriptor()}
															  , { propertyName => true, () => new PropertyInfoLocalizationDescriptor() }
														  };

		/// <summary>
		/// Sub-property descriptors come first and the main one last; entries with an empty
		/// property name or a failed Init are dropped.
		/// </summary>
		internal static IEnumerable<LocalizationValueDesciptor> GetDescriptors( DependencyObject obj, string code)
		{
			return new[] { code }
				.Select(c => resourceCodeRegex.Match( c ) )
				.Where(match => match.Success)
				.SelectMany(match =>
				{
					string prefix = match.Groups["prefix"].Captures[0].Value;
					// Without an explicit property, the target type's content property is used, so
					// 'Common/Save' on a control whose content property is Text localizes Text.
					string firstPropertyName = match.Groups["firstProperty"].Captures.Cast<Group>().FirstOrDefault().SelectOrDefault(group => group.Value )
					                           ?? GetDefaultContentPropertyName(obj);
					string firstName = match.Groups["firstName"].Captures[0].Value;

					string propertiesGroup = match.Groups["properties"].Captures.Cast<Group>().FirstOrDefault().SelectOrDefault(group => group.Value ) 
						?? string.Empty;
					string[] properties = propertiesGroup.Split( new [] {';'}, StringSplitOptions.RemoveEmptyEntries);

					return properties
						.Select( subPropertyCode => subResourceCodeRegex.Match( subPropertyCode ) )
						.Where(subMatch => subMatch.Success)
						.Select(subMatch =>
						{
							string propertyName = subMatch.Groups["property"].Captures[0].Value;
							string name = subMatch.Groups["name"].Captures.Cast<Group>().FirstOrDefault().SelectOrDefault(group => group.Value); 
							if (name == null)
							{
								// A sub entry without its own name gets one derived from
								// firstName: 'Save' with property 'ToolTip' gives 'Save_ToolTip'.
								name = "{0}_{1}".InvariantCultureFormat( firstName, propertyName );
							}

							return CreateLocalizationDescriptor(obj, propertyName, prefix, name);
						}).Concat( CreateLocalizationDescriptor(obj, firstPropertyName, prefix, firstName)).Where(info => info != null);
				});
		}

		private static LocalizationValueDesciptor CreateLocalizationDescriptor(DependencyObject obj, string propertyName, string prefix, string resourceName)
		{
			if (!propertyName.HasValue())
			{
				return null;
			}

		    var descriptor = descriptorSelectors.First(kpv => kpv.Key(propertyName)).Value.Invoke();

			// Init fails, for example, when the target has no matching property; the null result
			// is filtered out by GetDescriptors.
			if (!descriptor.Init(obj, propertyName, prefix, resourceName))
			{
				return null;
			}

			return descriptor;
		}

		/// <summary>
		/// Null values give an empty string, and strings or non-enumerables use ToString; other
		/// enumerables join each item's default-content text with spaces, so items 'Save' and 'All'
		/// give 'Save All'.
		/// </summary>
		public static string GetContent(object obj, string propertyName)
		{
		    if (!propertyName.HasValue())
			{
				return string.Empty;
			}

			object value = obj.Reflection().Get(propertyName);
			var valueAsEnumerable = value as IEnumerable;	
			if (value == null)
			{
				return string.Empty;
			}

			if (value is string || valueAsEnumerable == null)
			{
				return value.ToString();
			}

			// we have an enumerable that isn't a string, need to join all of the content together
			return string.Join(" ", valueAsEnumerable.Cast<object>().Select(o => GetContent(o, GetDefaultContentPropertyName(o))));	
		}

		public static string GetDefaultContentPropertyName(object obj)
		{
			if (obj == null)
			{
				return null;
			}

			// Inherited attributes count, so subclasses report their base type's content property.
			object[] attributes = obj.GetType().GetCustomAttributes(typeof(ContentPropertyAttribute), true);

			var attribute = attributes.FirstOrDefault() as ContentPropertyAttribute;
			if (attribute != null)
			{
				return attribute.Name;
			}

			return null;
		}

		/// <summary>
		/// Calls to Break are removed when DEBUG is not defined.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		internal static void Break(string text)
		{
			System.Diagnostics.Debugger.Break();
		}

        private static ILog Log { get { return Lazy.Get(ref _log, () => LogManager.GetLogger((typeof(Localization)))); } }
        private static ILog _log; 

	}
}
