/*
 * Loads the organisation's addressable content catalog as a single sub-operation, labelled with a
 * localized download or load text. LoadCatalog finishes at once when there is no content system
 * (failure) or when the user's default catalog is already loaded (success). Otherwise it starts a
 * download or a cache load and finishes in OnCatalogResult. If the content system does not start
 * the request, the operation still succeeds as long as some catalog is loaded.
 */
using Echo.Platform.Systems;

namespace Echo.Networking
{
    /// <summary>
    /// The first step of every addressable content download or load: the organisation's content
    /// catalog, downloaded or loaded from the cache. An already loaded catalog counts as done.
    /// </summary>
    public class AddressableCatalogLoadOperation : AddressableContentLoadOperation
    {
        private const string CATALOG_DOWNLOAD_KEY = "echo_operation_addressables_catalog_download";
        private const string CATALOG_LOAD_KEY = "echo_operation_addressables_catalog_load";
        private const string CATALOG_ERROR_KEY = "echo_operation_addressables_catalog_error";

        private readonly bool _download;

        public AddressableCatalogLoadOperation(UserInOrganization user, bool download) : base(user)
        {
            _download = download;
        }

        protected override void LoadSubOperations()
        {
            AddSubOperation(GetLocalizedString(_download ? CATALOG_DOWNLOAD_KEY : CATALOG_LOAD_KEY), LoadCatalog);
        }

        private void LoadCatalog()
        {
            AddressableContentSystem contentSystem = EchoApp.GetSharedSystem<AddressableContentSystem>();
            if (contentSystem == null)
            {
                // Every failure path reports the same localized catalog error text.
                OnFailed(GetLocalizedString(CATALOG_ERROR_KEY));
                return;
            }

            if (AddressableContent.IsContentCatalogLoaded(AddressableContentSystem.GetDefaultCatalogPath(_user)))
            {
                OnSuccess();
                return;
            }

            bool started = _download
                ? contentSystem.DownloadContentCatalog(_user, OnCatalogResult)
                : contentSystem.LoadContentCatalog(_user, OnCatalogResult);
            // A request that did not start is not an error as long as any catalog is loaded, not
            // necessarily this user's default one.
            if (!started)
            {
                if (contentSystem.HasLoadedCatalogs)
                {
                    OnSuccess();
                }
                else
                {
                    OnFailed(GetLocalizedString(CATALOG_ERROR_KEY));
                }
            }
        }

        private void OnCatalogResult(Echo.Shared.Api.RequestResult result)
        {
            if (result.success)
            {
                OnSuccess();
            }
            else
            {
                OnFailed(GetLocalizedString(CATALOG_ERROR_KEY));
            }
        }
    }
}
