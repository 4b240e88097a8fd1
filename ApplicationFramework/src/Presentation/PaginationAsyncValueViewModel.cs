/*
 * Shows one page at a time of an asynchronously loaded list, with commands to jump to a chosen,
 * next, previous, first or last page. Each command first writes its target page into the shared
 * _fetchingPage field and then triggers Items.Fetch. The fetch step reads that field, asks the
 * source delegate for that page and tags the result with its number. When a page arrives, the
 * subscription in OnInjected copies that number into CurrentPage. It refetches the last page if
 * the separately observed page count has fallen to or below the loaded page. CurrentPage and
 * PageCount feed each command's CanExecute, so commands enable and disable as loads finish and the
 * count changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using velneNex.Umbrella;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.Light.Extensions;

namespace ApplicationFramework.Presentation
{
    /// <summary>
    /// Defines an AsyncValueViewModel that supports pagination.
    /// </summary>
    public class PaginationAsyncValueViewModel<T> : ViewModelBase
    {
        /// <summary>
        /// Builder pipeline for Items: the caller's customisation runs first, then the
        /// page-fetching Execute step is appended.
        /// </summary>
        private readonly Func<IAsyncValueViewModelBuilder<ItemCollectionPage<T>, ItemCollectionPage<T>>, IAsyncValueViewModelBuilder<ItemCollectionPage<T>, ItemCollectionPage<T>>> _build;
        private readonly IObservable<int> _pageCount;
        /// <summary>
        /// Page number that the next Items.Fetch will request; written by the commands and the
        /// clamp logic, read when the fetch runs.
        /// </summary>
        private int _fetchingPage;

        public PaginationAsyncValueViewModel(Func<int, IAsyncValue<IEnumerable<T>>> source, Func<IAsyncValueViewModelBuilder<ItemCollectionPage<T>, ItemCollectionPage<T>>, IAsyncValueViewModelBuilder<ItemCollectionPage<T>, ItemCollectionPage<T>>> build, IObservable<int> pageCount, int startingPage = 0)
        {
            _build = b => build(b).Execute(() =>
            {
                // Copying the field into a local fixes the page number that is tagged onto the
                // results, even if a command changes _fetchingPage while this request is still
                // running.
                int page = _fetchingPage;
                return source(page).Select(items=>items.ToPagedCollection(page)).AsAsyncValue();
            });
            _pageCount = pageCount;
            // startingPage only picks the first page that is fetched; CurrentPage follows once
            // that page has loaded.
            _fetchingPage = startingPage;
        }
        /// <summary>
        /// Convenience overload that uses an identity builder, so Items gets only the fetch step.
        /// </summary>
        public PaginationAsyncValueViewModel(Func<int, IAsyncValue<IEnumerable<T>>> source, IObservable<int> pageCount, int startingPage = 0) : this(source, b => b, pageCount, startingPage) { }

        protected override void OnInjected()
        {
            base.OnInjected();

            // The Do steps run in order, so CurrentPage is updated from the freshly loaded page
            // before the clamp check below compares it with PageCount.
            Items.Value.Select(dataContext => (ItemCollectionPage<T>)dataContext.Value).Do(items =>
            {
                CurrentPage = items.SelectOrDefault(i => i.Page, 0);
            }).Do(items =>
            {
                // If the count shrank to or below the loaded page, reload the last page instead. With
                // PageCount 3 and CurrentPage 5, this fetches page 2. With PageCount 0 nothing is
                // fetched.
                if(PageCount > 0 && CurrentPage >= PageCount)
                {
                    // otherwise nothing would be downloaded
                    _fetchingPage = (PageCount - 1); // we count pages from 0
                    // This reruns the Items fetch, and its result passes through this same
                    // subscription again, which sets CurrentPage to the clamped page.
                    Items.Fetch.Execute();
                }                
            }).Subscribe(items =>
            {
                _log.InfoFormat("Page {0} loaded", items.SelectOrDefault(i => i.Page, 0));
            }, e =>
            {
                _log.Error("Select page subscription failed!", e);
            }).DisposeWith(Subscriptions);

            // Mirrors the external count into PageCount, which the CanExecute checks of FetchPage,
            // Next and Last and the clamp check above depend on.
            _pageCount.Do(count =>
            {
                PageCount = count;
            }).Subscribe((_) =>
            {

            }, e =>
            {
                _log.Error("Page count subscription failed!", e);
            }).DisposeWith(Subscriptions);
        }

        /// <summary>
        /// Gets an AsyncValue of paginated items
        /// </summary>
        public IAsyncValueViewModel<ItemCollectionPage<T>> Items { get { return this.AsyncValueViewModelProvider().Get<ItemCollectionPage<T>>("Items", _build); } }


        /// <summary>
        /// Query for a specific page.
        /// </summary>
        public ICommand FetchPage
        {
            get
            {
                // Enabled only for a page inside [0, PageCount) that is not the current one. With
                // PageCount 4 and CurrentPage 1, pages 0, 2 and 3 pass, while 1, 4 and null do
                // not. The first Execute sets the target and the second then fetches it, so their
                // order matters.
                return this.CommandProvider().Get<int?>("FetchPage", b =>
                    b.CanExecute(this.ObserveProperty("CurrentPage").Merge(this.ObserveProperty("PageCount")).SelectUnit(), page => page.HasValue && page.Value >= 0 && page.Value < PageCount && page != CurrentPage)
                      .Execute(page => _fetchingPage = (page ?? 0))
                      .Execute(Items.Fetch)
                      .Error(e => _log.Warn("Failled to load page {0}".InvariantCultureFormat(_fetchingPage), e))
                );
            }
        }

        /// <summary>
        /// Gets the current page.
        /// </summary>
        public int CurrentPage
        {
            // The property-name strings here must match those passed to ObserveProperty in the
            // commands, or their CanExecute will not refresh.
            get { return GetValue<int>("CurrentPage"); }
            private set { SetValue("CurrentPage", value); }
        }

        /// <summary>
        /// Gets the page count.
        /// </summary>
        public int PageCount
        {
            get { return GetValue<int>("PageCount"); }
            private set { SetValue("PageCount", value); }
        }

        /// <summary>
        /// Gets a command to goto next page.
        /// </summary>
        public ICommand Next
        {
            get
            {
                // Enabled while CurrentPage + 1 < PageCount. With PageCount 3, page 1 can advance
                // to 2, but page 2 cannot advance. The target is set inside DeferredStart on
                // ThreadPoolScheduler, and Items.Fetch runs as the callback afterwards.
                return
                    this.CommandProvider().GetAsync<int>("Next",
                                                  b => b.CanExecute(
                                                      this.ObservePropertiesWithInitialValue("CurrentPage", "PageCount").Select(_  => CurrentPage + 1 < PageCount))
                                                      .Execute(_ => AsyncValue.DeferredStart(() => _fetchingPage = CurrentPage + 1, ThreadPoolScheduler))
                                                      .Callback(Items.Fetch)
                                                      .Error(e => _log.Warn("Failed to load page {0} (Next)".InvariantCultureFormat(_fetchingPage), e)));
            }
        }

        /// <summary>
        /// Gets a command to goto previous page.
        /// </summary>
        public ICommand Previous
        {
            get
            {
                // Enabled from page 1 upward. Only CurrentPage is observed here, because a lower
                // bound does not depend on PageCount.
                return
                    this.CommandProvider().GetAsync<int>("Previous",
                                                  b => b.CanExecute(this.ObservePropertyWithInitialValue("CurrentPage").Select(_ => CurrentPage - 1 >= 0))
                                                      .Execute(_ => AsyncValue.DeferredStart(() => _fetchingPage = CurrentPage - 1, ThreadPoolScheduler))
                                                      .Callback(Items.Fetch)
                                                      .Error(e => _log.Warn("Failed to load page {0} (Previous)".InvariantCultureFormat(_fetchingPage), e)));
            }
        }

        /// <summary>
        /// Gets a command to goto the first page.
        /// </summary>
        public ICommand First
        {
            get
            {
                // Enabled whenever the current page is past page 0, and always targets page 0.
                return
                    this.CommandProvider().GetAsync<int>("First",
                                                  b => b.CanExecute(
                                                      this.ObservePropertiesWithInitialValue("CurrentPage").Select(_ => CurrentPage > 0))
                                .Execute(_ => AsyncValue.DeferredStart(() => _fetchingPage = 0, ThreadPoolScheduler))
                                .Callback(Items.Fetch)
                                .Error(e => _log.Warn("Failed to load page {0} (First)".InvariantCultureFormat(_fetchingPage), e)));
            }
        }

        /// <summary>
        /// Gets a command to goto the last page.
        /// </summary>
        public ICommand Last
        {
            get
            {
                // Targets PageCount - 1 and is enabled only below it. With PageCount 5, pages 0 to
                // 3 enable the command and it jumps to 4. With PageCount 0 the bound is -1, so it
                // stays disabled.
                return
                    this.CommandProvider().GetAsync<int>("Last",
                                                  b => b.CanExecute(this.ObservePropertiesWithInitialValue("CurrentPage", "PageCount").Select(_ => CurrentPage < PageCount - 1))
                                                      .Execute(_ => AsyncValue.DeferredStart(() => _fetchingPage = PageCount - 1, ThreadPoolScheduler))
                                                      .Callback(Items.Fetch)
                                                      .Error(e => _log.Warn("Failed to load page {0} (Last)".InvariantCultureFormat(_fetchingPage), e)));
            }
        }

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }

    public static class ItemCollectionPageExtensions
    {
        /// <summary>
        /// ToArray materialises the sequence once, so the page holds a snapshot and enumerating it
        /// again does not rerun the source query.
        /// </summary>
        public static ItemCollectionPage<T> ToPagedCollection<T>(this IEnumerable<T> items, int page)
        {
            return new ItemCollectionPage<T>(items.ToArray(), page);
        }
    }

    /// <summary>
    /// Pairs a fixed item array with the zero-based page number it was fetched for.
    /// </summary>
    public class ItemCollectionPage<T> : IEnumerable<T>
    {
        public int Page { get; set; }

        public ItemCollectionPage(T[] items, int page)
        {
            Page = page;
            _items = items;
        }

        private readonly IEnumerable<T> _items;

        #region Implementation of IEnumerable

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
