/*
 * Loads news articles from the data service in pages of 20, appends them to a bound collection,
 * and opens a chosen article in the browser after logging an analytics event. Initialize runs the
 * first load. Each later run of LoadItemsCommand fetches the page that CurrentPage names and, on
 * success, advances it, so the page counter and the collection grow together.
 */
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    [AllowAnonymousAccess]
    public class NewsViewModel : BaseViewModel
    {
        readonly IMvxNavigationService _navigationService;
        private readonly Services.IAnalyticsService _analyticsService;

        public NewsViewModel(IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title => Resources.StoriesAndNews;

        const int _pageSize = 20;
        /// <summary>
        /// Set once a page comes back shorter than _pageSize, which marks the end of the feed.
        /// </summary>
        bool _loadedAllPages;

        public ObservableRangeCollection<Article> Articles { get; } = new ObservableRangeCollection<Article>();

        int currentPage = 1;
        public int CurrentPage
        {
            get { return currentPage; }
            private set
            {
                if (currentPage == value)
                    return;

                currentPage = value;
                RaisePropertyChanged(nameof(CurrentPage));
            }
        }

        /// <summary>
        /// Expression-bodied, so each read builds a new command object and no command state carries
        /// over between reads.
        /// </summary>
        public IMvxAsyncCommand LoadItemsCommand => new MvxAsyncCommand(LoadItems);
        public IMvxAsyncCommand<Article> ViewCommand => new MvxAsyncCommand<Article>(ViewArticle);

        public override async Task Initialize()
        {
            await LoadItemsCommand.ExecuteAsync();

            await base.Initialize();
        }

        async Task LoadItems()
        {
            // Stops once the end is known and the collection holds fewer items than the fetched
            // pages would fill. Example: pages of 20 and 5 leave CurrentPage at 3 with 25 items;
            // 25 < 40, so no further request is made.
            if (_loadedAllPages && Articles.Count < (CurrentPage-1)*_pageSize)
                return;

            // Only the first page shows the busy state, but IsBusy is cleared at the end of every
            // call.
            if (CurrentPage == 1)
            {
                IsBusy = true;
            }

            // The page number advances only once a result arrives, so a failed call retries the
            // same page.
            var articles = await DataCall(cancellationToken => DataService.GetArticles(CurrentPage, _pageSize, cancellationToken));
            if (articles != null)
            {
                CurrentPage++;
                if (articles.Count < _pageSize)
                {
                    _loadedAllPages = true;
                }
                if (Articles.Count == 0)
                {
                    await Task.Delay(30);
                }
                Articles.AddRange(articles, NotifyCollectionChangedAction.Add);
            }

            IsBusy = false;
        }

        private async Task ViewArticle(Article article)
        {
            // A null article gives empty strings for both analytics values; the date uses the
            // sortable "s" format.
            var dict = new Dictionary<string, object>
            {
                {"title_of_story", article?.Title ?? string.Empty},
                {"date_published", article?.Date.ToString("s") ?? string.Empty}
            };
            _analyticsService.LogEvent("news_story_viewed", dict);
            await Browser.OpenAsync(article.Link);
        }
    }
}
