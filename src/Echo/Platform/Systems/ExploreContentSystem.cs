/*
 * Tailors ContentSystem for this product: downloading organisation data queues data then media
 * operations, while loading it queues a single load operation. Both addressable content steps keep
 * the base operation and append a product-specific step after the base's own steps, so they are
 * added in that order.
 */
using Echo.Networking;
using UnityEngine;

namespace Echo.Platform.Systems {
    public class ExploreContentSystem : ContentSystem {
        public override ContentLoadOperation DownloadOrganisationData(UserInOrganization user) {
            ContentLoadOperation loadOperation = new ContentLoadOperation();
            loadOperation.AddOperation(new ExploreOrganisationDataDownloadOperation(user));
            loadOperation.AddOperation(new ExploreMediaDownloadOperation(user));
            return loadOperation;
        }

        public override ContentLoadOperation LoadOrganisationData(UserInOrganization user) {
            ContentLoadOperation loadOperation = new ContentLoadOperation();
            loadOperation.AddOperation(new ExploreOrganisationDataLoadOperation(user));
            return loadOperation;
        }

        /// <summary>
        /// Building on the base operation keeps its steps first; the product step is appended to
        /// the same operation.
        /// </summary>
        public override ContentLoadOperation DownloadAddressableContent(UserInOrganization user) {
            ContentLoadOperation loadOperation = base.DownloadAddressableContent(user);
            loadOperation.AddOperation(new ExploreAddressableContentDownloadOperation(user));
            return loadOperation;
        }

        public override ContentLoadOperation LoadAddressableContent(UserInOrganization user) {
            ContentLoadOperation loadOperation = base.LoadAddressableContent(user);
            loadOperation.AddOperation(new ExploreAddressableContentLoadOperation(user));
            return loadOperation;
        }
    }
}
