/*
 * Downloads addressable content for the guide experience by registering one sub-operation that
 * calls the base DownloadContent, with no narrowing by model.
 */
using Echo.Shared;

namespace Echo.Networking
{
    public class GuideAddressableContentDownloadOperation : AddressableContentLoadOperation
    {
        public GuideAddressableContentDownloadOperation(UserInOrganization user) : base(user) { }

        protected override void LoadSubOperations()
        {
            AddSubOperation(GetLocalizedString(CONTENT_DOWNLOAD_KEY), DownloadContent);
        }
    }
}
