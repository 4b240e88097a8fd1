/*
 * Reactive and convenience helpers over a navigation controller: event streams for completed
 * navigations, NavigateTo and GoBack overloads that pack parameters into key/value pairs, typed
 * reads of the current or previous request's string parameters, and live binding of an observable
 * into a request's parameters. Event streams attach their handler on subscribe and detach it on
 * dispose. GoBack writes its parameters into PreviousRequest before navigating back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Controls;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Navigation;
using System.Reactive;
using System.ComponentModel;
using System.Globalization;

namespace velneNex.Umbrella.Presentation.Navigation
{
	public static class INavigationControllerExtensions
	{
		public static IObservable<NavigatedToEventArgs<T>> AsNavigatedTo<T>(
				this INavigationController<T> controller,
				T page)
		{
			// Only navigations whose reported page equals the given page pass, compared with
			// Equals.
			return Observable.FromEventPattern<NavigatedToEventArgs<T>>(
					h => controller.NavigatedTo += h,
					h => controller.NavigatedTo -= h)
					.Where(e => e.EventArgs.Page.Equals(page))
					.Select(e => e.EventArgs);
		}

		/// <summary>
		/// Every navigation the controller reports, in order.
		/// </summary>
		public static IObservable<NavigatedToEventArgs<T>> ObserveNavigated<T>(this INavigationController<T> controller)
		{
			return Observable.FromEventPattern<NavigatedToEventArgs<T>>(
					h => controller.NavigatedTo += h,
					h => controller.NavigatedTo -= h)
					.Select(e => e.EventArgs);
		}

		public static void NavigateTo<T>(this INavigationController<T> controller, T page, object entity, Dictionary<string, string> parameters)
		{
			controller.NavigateTo(
					page,
					entity,
					parameters.ToArray());
		}

		public static void NavigateTo<T>(this INavigationController<T> controller, T page, object entity, string parameter, string value)
		{
			controller.NavigateTo(
					page,
					entity,
					new KeyValuePair<string, string>(parameter, value));
		}

		public static TOutput GetCurrentRequestParameter<TPage, TOutput>(
				this INavigationController<TPage> controller,
				string parameter,
				Func<TOutput> defaultValue)
		{
			return getRequestParameter(controller.CurrentRequest, parameter, defaultValue);
		}

		public static TOutput GetPreviousRequestParameter<TPage, TOutput>(
				this INavigationController<TPage> controller,
				string parameter,
				Func<TOutput> defaultValue)
		{
			return getRequestParameter(controller.PreviousRequest, parameter, defaultValue);
		}

		/// <summary>
		/// Converts a request parameter to any type of item by parsing enums, using
		/// the TypeConverterAttribute, or Convert.ChangeType if no attribute exists.
		/// Returns the default value when the parameter is missing.
		/// </summary>
		static TOutput getRequestParameter<TOutput>(
				NavigationRequest navigationRequest,
				string parameter,
				Func<TOutput> defaultValue)
		{
			string rawValue;
			// The default factory is only invoked when the parameter is absent; a present value
			// that fails to convert throws instead of falling back.
			if (navigationRequest.Parameters.TryGetValue(parameter, out rawValue))
			{
				var converters = typeof(TOutput).GetCustomAttributes(typeof(TypeConverterAttribute), true).OfType<TypeConverterAttribute>();
				// Enums are parsed by name, ignoring case, so "red" maps to a Red member;
				// converter attributes are not consulted for enum types.
				if (typeof(TOutput).IsEnum)
				{
					return (TOutput)Enum.Parse(typeof(TOutput), rawValue, true);
				}
				else
				{
					var typeAttribute = converters.FirstOrDefault();
					if (typeAttribute != null)
					{
						// The converter type is resolved by name, and if it can't be loaded
						// conversion falls through to Convert.ChangeType below. Only the first
						// attribute found, inherited ones included, is used.
						Type type = Type.GetType(typeAttribute.ConverterTypeName);
						if (type != null)
						{
							var converter = (TypeConverter)Activator.CreateInstance(type);
							return (TOutput)converter.ConvertFrom(null, CultureInfo.InvariantCulture, rawValue);
						}
					}

					// For example, a raw "3" read as int becomes 3, parsed with the invariant
					// culture so the result doesn't depend on the user's locale.
					return (TOutput)Convert.ChangeType(rawValue, typeof(TOutput), CultureInfo.InvariantCulture);
				}
			}
			else
			{
				return defaultValue();
			}
		}

		/// <summary>
		/// Updates a parameter of the current request in a live way.
		/// </summary>
		public static IDisposable UpdateParameter<T>(
				this INavigationController<T> controller,
				string parameterName,
				IObservable<string> values)
		{
			// The current request is captured now, so later navigations don't redirect the updates
			// to a new request.
			return UpdateParameter(controller, parameterName, values, controller.CurrentRequest);
		}

		public static IDisposable UpdateParameter<T>(
				this INavigationController<T> controller,
				string parameterName,
				IObservable<string> values,
				NavigationRequest request)
		{
			// Each emitted value overwrites the named parameter; updates stop once the request's
			// page-left-history observable fires, or when the returned handle is disposed.
			return values
					.TakeUntil(controller.AsPageLeftHistory(request))
					.Subscribe(newValue => request.Parameters[parameterName] = newValue);
		}

		public static void GoBack<T>(
				this INavigationController<T> controller,
				params KeyValuePair<string, string>[] updatedParameters)
		{
			// The parameters are merged before navigating back, so the earlier request already
			// carries them when GoBack runs.
			controller.PreviousRequest.Parameters.Merge(updatedParameters);
			controller.GoBack();
		}

		public static void GoBack<T>(
				this INavigationController<T> controller,
				string key,
				string value)
		{
			controller.PreviousRequest.Parameters[key] = value;
			controller.GoBack();
		}
	}
}
