/*
 * Supplies this product's organisation download step by queuing an organisation data download
 * followed by a media download for the user. All other content behaviour is inherited from
 * ContentSystem.
 */
using Echo.Networking;
using UnityEngine;

namespace Echo.Platform.Systems {
    public class CreateContentSystem : ContentSystem {

        public override ContentLoadOperation DownloadOrganisationData(UserInOrganization user) {
            ContentLoadOperation loadOperation = new ContentLoadOperation();
            loadOperation.AddOperation(new CreateOrganisationDataDownloadOperation(user));
            loadOperation.AddOperation(new CreateMediaDownloadOperation(user));
            return loadOperation;
        }

    }
}
