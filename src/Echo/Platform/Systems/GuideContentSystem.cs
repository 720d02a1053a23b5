/*
 * Tailors ContentSystem for this product: downloading organisation data queues data then media
 * operations, while loading it queues a single load operation. Both addressable content steps
 * start from the base class's operation and append a product-specific step after it, keeping the
 * base steps first.
 */
using Echo.Networking;
using UnityEngine;

namespace Echo.Platform.Systems {
    public class GuideContentSystem : ContentSystem {

        public override ContentLoadOperation DownloadOrganisationData(UserInOrganization user) {

            ContentLoadOperation loadOperation = new ContentLoadOperation();
            loadOperation.AddOperation(new GuideOrganisationDataDownloadOperation(user));
            loadOperation.AddOperation(new GuideMediaDownloadOperation(user));
            return loadOperation;
        }

        public override ContentLoadOperation LoadOrganisationData(UserInOrganization user) {
            ContentLoadOperation loadOperation = new ContentLoadOperation();
            loadOperation.AddOperation(new GuideOrganisationDataLoadOperation(user));
            return loadOperation;
        }

        /// <summary>
        /// Calling the base first means its steps precede the product step within the returned
        /// operation.
        /// </summary>
        public override ContentLoadOperation DownloadAddressableContent(UserInOrganization user) {
            ContentLoadOperation loadOperation = base.DownloadAddressableContent(user);
            loadOperation.AddOperation(new GuideAddressableContentDownloadOperation(user));
            return loadOperation;
        }

        public override ContentLoadOperation LoadAddressableContent(UserInOrganization user) {
            ContentLoadOperation loadOperation = base.LoadAddressableContent(user);
            loadOperation.AddOperation(new GuideAddressableContentLoadOperation(user));
            return loadOperation;
        }
    }
}
