/*
 * For this app, downloading organisation data runs the organisation data operation and then the
 * media operation, in the order they are added. Loading and the addressable content operations
 * come from the base class.
 */
using Echo.Networking;

namespace Echo.Platform.Systems
{
    public class MyEchoContentSystem : ContentSystem
    {
        public override ContentLoadOperation DownloadOrganisationData(UserInOrganization user)
        {
            ContentLoadOperation loadOperation = new ContentLoadOperation();
            loadOperation.AddOperation(new MyEchoOrganisationDataDownloadOperation(user));
            loadOperation.AddOperation(new MyEchoMediaDownloadOperation(user));
            return loadOperation;
        }
    }
}
