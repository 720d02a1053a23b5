/*
 * Loads addressable content for the guide experience by registering a single sub-operation that
 * calls the base LoadContent under a localized label.
 */
using Echo.Shared;

namespace Echo.Networking
{
    public class GuideAddressableContentLoadOperation : AddressableContentLoadOperation
    {
        public GuideAddressableContentLoadOperation(UserInOrganization user) : base(user) { }

        protected override void LoadSubOperations()
        {
            AddSubOperation(GetLocalizedString(CONTENT_LOAD_KEY), LoadContent);
        }
    }
}
