using System;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reactive;
using System.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Reflection;
using System.Globalization;
using System.Windows.Markup.Localizer;
using velneNex.Umbrella;
using velneNex.Umbrella.Localisation;
using velneNex.Umbrella.Logging;

namespace velneNex.Umbrella.Views
{
    /// <summary>
    /// Class used to render controls (notably UserControls) offscreen
    /// and get a .png or Bitmap img out of it
    /// The classic approach of using RenderTargetBitmap works, but fails
    /// with some rendering artifacts once the UC uses effects
    /// This renderer gets around this by using a WPF context that renders
    /// offscreen, and uses a dedicated STA thread
    /// to prevent impacting the running thread
    /// </summary>
    public static class OffscreenControlRenderer
    {
        /// <summary>
        /// Created on first access through Lazy.Get and handed out only after its dispatcher
        /// exists, so the first caller blocks until the thread is ready.
        /// </summary>
        public static Thread CompositionThread
        {
            get
            {
                return Lazy.Get(ref _compositionThread, () =>
                                                                              {
                                                                                  // We're going ot have to wait this thread to initialize
                                                                                  // before we can leverage it
                                                                                  var loaded = new ManualResetEvent(false);
                                                                                  // The dispatcher is created before loaded is set, so
                                                                                  // Dispatcher.FromThread can find it once
                                                                                  // CompositionThread returns. Dispatcher.Run blocks
                                                                                  // until that dispatcher shuts down.
                                                                                  var thread = new Thread(() =>
                                                                                                              {
                                                                                                                  // Make sure the dispatcher for this thread
                                                                                                                  // gets created
                                                                                                                  var dummy = Dispatcher.CurrentDispatcher;

                                                                                                                  loaded.Set();

                                                                                                                  Dispatcher.Run();

                                                                                                                  _log.DebugFormat("Composition thread finished");

                                                                                                                  // Get rid of the reference to the thread so we could restart it again
                                                                                                                  // if we find ourselves in this situation again
                                                                                                                  // (Should never happen in theory :-\ )
                                                                                                                  _compositionThread = null;
                                                                                                              })
                                                                                                  {
                                                                                                      Name = "Composition Thread"
                                                                                                  };
                                                                                  // WPF objects need an STA thread, and the apartment
                                                                                  // state can only be set before Start.
                                                                                  thread.SetApartmentState(ApartmentState.STA);
                                                                                  thread.IsBackground = true;
                                                                                  thread.Start();

                                                                                  // Before returning, we must make sure the thread has initialized
                                                                                  // (see loaded.Set) in above code
                                                                                  loaded.WaitOne();

                                                                                  return thread;
                                                                              });
            }
        }

        public static Dispatcher CompositionDispatcher
        {
            get
            {
                // CompositionThread only returns once the thread has created its dispatcher, so
                // FromThread finds one here instead of returning null.
                return Dispatcher.FromThread(CompositionThread);
            }
        }

        /// <summary>
        /// Builds the control on the composition thread and blocks the caller until it is ready. It
        /// throws TimeoutException if this takes longer than timeout. The returned control belongs
        /// to that thread, so later access must go through CompositionDispatcher or Invoke.
        /// </summary>
        public static ContentControl CreateControl<T>(
            Action<T> controlInitializer,
            double width,
            double height,
            TimeSpan timeout,
            CultureInfo culture = null)
            where T : UIElement, new()
        {
            ContentControl result = null;

            // The fallback is the caller's UI culture, read here on the calling thread, not the
            // composition thread's.
            var cult = culture ?? CultureInfo.CurrentUICulture;
            Observable.Return<object>(null)
                .ObserveOn(CompositionDispatcher)
                .Select(_ =>
                            {
                                // do not use CurrentCulture
                                using (new CultureContext(cult))
                                {
                                    var control = new ContentControl();
                                    // Language is only forced when a culture is passed explicitly.
                                    // With the fallback culture the control keeps its default
                                    // language.
                                    if (culture != null)
                                    {
                                        // Be sure to forcefully change the language
                                        // because WPF localisation does not use naked Cultures but Language
                                        control.Language = XmlLanguage.GetLanguage(cult.IetfLanguageTag);
                                    }

                                    var child = new T();
                                    control.Content = child;
                                    // The initializer runs after the child is set as Content but
                                    // before the template and layout passes.
                                    controlInitializer(child);

                                    // Following the init of the child
                                    // because controlInitializer may badly declare impactful dependencies
                                    control.ApplyTemplate();

                                    // Start evaluating the measure of the content of the image
                                    control.Measure(new Size(width, height));

                                    // Arrange it, to have the control reflect in its desired size
                                    control.Arrange(new Rect(0, 0, width, height));

                                    // Update the layout in case another pass is needed
                                    control.UpdateLayout();

                                    // Generate the image
                                    // Caution : if this code is too slow with Huge images (width, height), 
                                    // you could partially render the image to a texture in several steps
                                    // See http://stackoverflow.com/questions/3672087/is-it-possible-to-copy-part-of-an-wpf-window-into-a-single-bitmap-without-stitch
                                    // Look for gather/scatter image aggregation with pixel offset
                                    // you could then restich images
                                    var imageSource = new RenderTargetBitmap(
                                        (int)width, (int)height, 96, 96, PixelFormats.Pbgra32);
                                    // The width and height are truncated to whole pixels at 96
                                    // dpi, so 199.9 gives 199. The bitmap itself is dropped and
                                    // only the control is returned.
                                    imageSource.Render(control);

                                    return control;
                                }
                            })
                .Timeout(timeout)
                .ForEach(ctl => result = ctl);

            return result;
        }

        /// <summary>
        /// Lays out the control at exactly width by height and returns it as a PNG stream that the
        /// caller owns. The control is used on the composition thread, so it must belong to it, for
        /// example one made by CreateControl. Blocks until done or throws on timeout.
        /// </summary>
        public static Stream GetBitmap<T>(T control, int width, int height, TimeSpan timeout, CultureInfo culture = null) where T : Control
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            var cult = culture ?? CultureInfo.CurrentUICulture;
            Stream result = null;
            Observable.Return(control)
                .ObserveOn(CompositionDispatcher)
                .Select(ctl =>
                {
                    // do not use CurrentCulture
                    using (new CultureContext(cult))
                    {
                        // Update the layout in case another pass is needed
                        // We need to arrange the control again to compute
                        // a new layout revolving around the new width/height.
                        // Otherwise scaling will occur, which we do not want here.
                        ctl.Measure(new Size(width, height));
                        // Arranging at the target rectangle makes the output reflect this size
                        // rather than an earlier layout.
                        ctl.Arrange(new Rect(0, 0, width, height));
                        ctl.UpdateLayout();

                        _log.DebugFormat("Rendering composed image");

                        // Generate the image
                        // Caution : if this code is too slow with Huge images (width, height),
                        // you could partially render the image to a texture in several steps
                        // See http://stackoverflow.com/questions/3672087/is-it-possible-to-copy-part-of-an-wpf-window-into-a-single-bitmap-without-stitch
                        // Look for gather/scatter image aggregation with pixel offset
                        // you could then restich images
                        var imageSource = new RenderTargetBitmap(
                            width, height, 96, 96, PixelFormats.Pbgra32);
                        imageSource.Render(ctl);

                        // A single non-interlaced PNG frame.
                        var encoder = new PngBitmapEncoder();
                        var img = BitmapFrame.Create(imageSource);
                        encoder.Frames.Add(img);
                        encoder.Interlace = PngInterlaceOption.Off;

                        var s = new MemoryStream();
                        encoder.Save(s);
                        // Rewinding means readers start at the first byte instead of the end left
                        // by Save.
                        s.Seek(0, SeekOrigin.Begin);
                        return s;
                    }
                })
                .Timeout(timeout)
                .ForEach(s => result = s);

            return result;
        }

        /// <summary>
        /// Runs the action on the composition thread and blocks until it completes. Exceptions from
        /// the action surface here. A timeout throws but does not stop an action already running.
        /// Calling from the composition thread itself blocks its own dispatcher, so the call can
        /// only end by timeout.
        /// </summary>
        public static void Invoke(Action action, TimeSpan timeout)
        {
            Observable.Return<object>(null)
                .ObserveOn(CompositionDispatcher)
                .Do(_ => action())
                .Timeout(timeout)
                .ForEach(_ => { });
        }

        /// <summary>
        /// Cleared by the thread when its dispatcher loop ends, so the next access starts a new
        /// one.
        /// </summary>
        private static Thread _compositionThread;

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
