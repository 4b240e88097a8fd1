/*
 * A XAML markup extension that shows, on a target property, values pushed by an observable found
 * at a binding path. It builds a MultiBinding from a one-way binding to the source and a two-way
 * proxy binding to the Value property of a shared ObservableValueConverter. The converter
 * subscribes to the source on the dispatcher, caches each new value and asks the
 * MultiBindingExpression to refresh the target. Values written back by the target reach Value
 * through ConvertBack and are passed on to an observer coerced from the source.
 */
using System;
using System.ComponentModel;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using ApplicationFramework.Extensions;

namespace ApplicationFramework.Views
{
    /// <summary>
    /// MarkupExtension to add support for IObservable<>, adding bindings.
    /// </summary>
    /// <example>{l:AsyncBinding LoginObservable.Login}</example>
    [MarkupExtensionReturnType(typeof(object))]
    public class AsyncBinding : MarkupExtension, IDisposable
    {
        public AsyncBinding()
        {
            // OneWay, because the source is only read to find the observable and is never written.
            _binding = new Binding
            {
                Mode = BindingMode.OneWay,
            };

            // _converter is already set here, because field initializers run before the
            // constructor body.
            _proxyBinding = new Binding("Value")
            {
                Mode = BindingMode.TwoWay,
                Source = _converter
            };

            // Order matters: Convert reads values[0] as the source and ConvertBack returns null in
            // that slot, so the proxy must stay second.
            _multiBinding = new MultiBinding
            {
                Converter = _converter,
                Bindings = { _binding, _proxyBinding }
            };
        }

        public AsyncBinding(string path)
            : this()
        {
            _binding.Path = new PropertyPath(path);
        }

        /// <summary>
        /// Holds one source subscription at a time; a new source replaces the old one through the
        /// SerialDisposable.
        /// </summary>
        private class ObservableValueConverter : IMultiValueConverter, IDisposable
        {
            private SerialDisposable _subscription = new SerialDisposable();
            /// <summary>
            /// Starting as UnsetValue makes the target use its fallback until the first value
            /// arrives.
            /// </summary>
            private object _lastValue = DependencyProperty.UnsetValue;
            /// <summary>
            /// Used only for the reference check in Bind, which avoids subscribing again to a
            /// source already bound.
            /// </summary>
            private object _boundValue;
            private IObserver<object> _observer;

            /// <summary>
            /// Called when either binding changes; values[1], the proxy value, is ignored and the
            /// cached value is returned.
            /// </summary>
            public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                Bind(values[0]);
                return _lastValue;
            }
            private void Bind(object boundValue)
            {
                // UnsetValue arrives while the path can't be resolved; ignoring it keeps the
                // current subscription and cached value.
                if (boundValue != DependencyProperty.UnsetValue
                    && !ReferenceEquals(boundValue, _boundValue))
                {
                    _boundValue = boundValue;

                    // The observer is taken from the original source, before a subject view model
                    // is swapped for its inner Observable.
                    _observer = boundValue.CoerceObserver<object>();

                    if (boundValue is Presentation.SVM.ISubjectViewModel)
                        boundValue = ((dynamic)boundValue).Observable;

                    // Assigning to the SerialDisposable disposes the previous source's
                    // subscription. ObserveOn moves values to the UI dispatcher before OnNext
                    // touches the binding.
                    _subscription.Disposable = boundValue.Coerse()
                        .ObserveOn(DispatcherScheduler.Instance)
                        .Subscribe(OnNext, OnException, OnCompleted);
                }

            }

            private void OnException(Exception e)
            {
            }

            private void OnCompleted()
            {
            }

            public object Value
            {
                get
                {
                    return _lastValue;
                }
                set
                {
                    // Reached through ConvertBack on the proxy; the value is cached and forwarded
                    // to the source's observer without refreshing the target.
                    _lastValue = value;
                    if (_observer != null)
                        _observer.OnNext(_lastValue);
                }
            }
            private void OnNext(object o)
            {
                // Equal values are skipped. A refresh calls Convert again, which returns the new
                // _lastValue.
                if (!Equals(_lastValue, o))
                {
                    _lastValue = o;

                    // Null until ProvideValue yields an expression; values that arrive earlier
                    // stay cached for the first Convert.
                    if (Expression != null)
                        Expression.UpdateTarget();
                }
            }

            public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Returns null for the one-way source binding and the target's value for the
                // proxy, which stores it in Value.
                return new[] { null, value };
            }

            public MultiBindingExpression Expression { get; set; }

            public void Dispose()
            {
                _subscription.Dispose();
            }
        }

        private ObservableValueConverter _converter = new ObservableValueConverter();
        private Binding _binding;
        private Binding _proxyBinding;
        private MultiBinding _multiBinding;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (serviceProvider != null)
            {
                var target = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
                if (target != null)
                {
                    var dependencyObject = target.TargetObject as DependencyObject;
                    // In the designer nothing is subscribed. Collection properties get
                    // Binding.DoNothing and keep their current value, and other properties get
                    // null.
                    if (dependencyObject != null &&
                        DesignerProperties.GetIsInDesignMode(dependencyObject))
                    {
                        var property = target.TargetProperty as DependencyProperty;
                        if (property != null && property.PropertyType == typeof(System.Collections.IEnumerable))
                            return Binding.DoNothing;
                        else
                            return null;
                    }
                }
            }

            // The expression is recorded so OnNext can refresh the target; when the result is not
            // an expression, Expression stays unset.
            var b = _multiBinding.ProvideValue(serviceProvider);
            if (b is MultiBindingExpression)
                _converter.Expression = ((MultiBindingExpression)b);

            return b;
        }

        public void Dispose()
        {
            _converter.Dispose();
        }
    }
}
