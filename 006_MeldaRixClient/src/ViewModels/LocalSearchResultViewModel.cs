/*
 * Loads a search result, filling in locally stored data when the item supports it, then marks the
 * view model loaded and visible.
 */
using MeldaRix.Client.Sync.AppModel;
using System.Threading.Tasks;
using MeldaRix.Client.Core;

namespace MeldaRix.Client.ViewModels
{
    public class LocalSearchResultViewModel : SearchResultViewModel
    {
        public LocalSearchResultViewModel(MeldaRix.Client.Services.IAppService appService) : base(appService)
        {

        }

        public override async Task LoadAsync()
        {
            IsBusy = true;

            var localSearchResult = Item as ILocalItem;
            // Items that are not ILocalItem skip the lookup entirely, and IsLocal keeps whatever
            // value it already had.
            if (localSearchResult != null)
            {
                var localItem = await this.AppService.ItemService.GetLocalAsync(Item.Id).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
               

                if (localItem != null)
                {
                    localSearchResult.SetLocalData(localItem);
                    IsLocal = localItem.HasLocalData;

                }
            }

           

            // Reached whether or not a local copy was found, so the result is still shown; IsBusy
            // is cleared last.
            IsLoaded = true;
            IsVisible = true;

            IsBusy = false;
        }
    }
}
