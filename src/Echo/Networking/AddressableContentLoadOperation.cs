/*
 * Provides helpers that run one download or load step on the shared AddressableContentSystem and
 * turn its callbacks into the base class's progress, success and failure signals. Subclasses call
 * these helpers from the sub-operations they register in LoadSubOperations. A helper ends its step
 * through the result callback, or fails it at once when the system is missing or DownloadContent
 * returns false. Failure reasons are localized, so the string table must already be loaded when
 * these run.
 */
using Echo.Platform.Systems;
using Echo.Shared.Api;

namespace Echo.Networking {
    public abstract class AddressableContentLoadOperation : OperationBase {
        private const string OPERATION_NAME_KEY = "echo_operation_addressables";
        protected const string CONTENT_DOWNLOAD_KEY = "echo_operation_addressables_content_download";
        protected const string CONTENT_LOAD_KEY = "echo_operation_addressables_content_load";
        private const string CONTENT_DOWNLOAD_ERROR_KEY = "echo_operation_addressables_content_download_error";
        private const string CONTENT_LOAD_ERROR_KEY = "echo_operation_addressables_content_load_error";
        /// <summary>
        /// The name goes through GetLocalizedString, so reading it before the string table has
        /// loaded throws; ContentLoadOperation reads it only after Initialized.
        /// </summary>
        public override string OperationName => GetLocalizedString(OPERATION_NAME_KEY);

        protected AddressableContentLoadOperation(UserInOrganization user) : base(user) { }

        /// <summary>
        /// The progress callback ignores reports once the download is done. Otherwise it converts
        /// bytes to megabytes; for example, 5,242,880 of 10,485,760 bytes shows as "5.00 / 10.00
        /// MB", placed after the current sub-operation name. Percent is forwarded unchanged to
        /// PercentageChanged, and OnSuccess later reports the step-count share for the whole step.
        /// </summary>
        protected void DownloadContent(System.Collections.IEnumerable keys) {
            AddressableContentSystem contentSystem = EchoApp.GetSharedSystem<AddressableContentSystem>();
            if (contentSystem != null
                && contentSystem.DownloadContent(
                    keys,
                    download => {
                        if (download.IsDone) {
                            return;
                        }
                        var total = download.TotalBytes / 1024.0f / 1024.0f;
                        var downloaded = download.DownloadedBytes / 1024.0f / 1024.0f;
                        var updateString = $"{downloaded:F2} / {total:F2} MB";
                        SignalSubOperationUpdate(updateString);
                        var newPercentage = download.Percent;
                        SignalPercentageChange(newPercentage);
                    },
                    result => {
                        if (result.success) {
                            OnSuccess();
                            return;
                        }

                        OnFailed(GetLocalizedString(CONTENT_DOWNLOAD_ERROR_KEY));
                    }))
            {
                return;
            }

            OnFailed(GetLocalizedString(CONTENT_DOWNLOAD_ERROR_KEY));
        }
        
        /// <summary>
        /// Follows the same flow as the keyed overload but calls the system's overload that takes
        /// no keys.
        /// </summary>
        protected void DownloadContent() {
            AddressableContentSystem contentSystem = EchoApp.GetSharedSystem<AddressableContentSystem>();
            if (contentSystem != null
                && contentSystem.DownloadContent(
                    download => {
                        if (download.IsDone) {
                            return;
                        }
                        var total = download.TotalBytes / 1024.0f / 1024.0f;
                        var downloaded = download.DownloadedBytes / 1024.0f / 1024.0f;
                        var updateString = $"{downloaded:F2} / {total:F2} MB";
                        SignalSubOperationUpdate(updateString);
                        var newPercentage = download.Percent;
                        SignalPercentageChange(newPercentage);
                    },
                    result => {
                        if (result.success) {
                            OnSuccess();
                            return;
                        }

                        OnFailed(GetLocalizedString(CONTENT_DOWNLOAD_ERROR_KEY));
                    }))
            {
                return;
            }

            OnFailed(GetLocalizedString(CONTENT_DOWNLOAD_ERROR_KEY));
        }
        
        /// <summary>
        /// Passes null where DownloadContent() passes its progress callback, so this helper raises
        /// no status or percentage updates of its own. Failures here use the load error text
        /// instead of the download one.
        /// </summary>
        protected void LoadContent() {
            AddressableContentSystem contentSystem = EchoApp.GetSharedSystem<AddressableContentSystem>();
            if (contentSystem != null
                && contentSystem.DownloadContent(
                    null,
                    result => {
                        if (result.success) {
                            OnSuccess();
                            return;
                        }

                        OnFailed(GetLocalizedString(CONTENT_LOAD_ERROR_KEY));
                    }))
            {
                return;
            }

            OnFailed(GetLocalizedString(CONTENT_LOAD_ERROR_KEY));
        }
    }
}
