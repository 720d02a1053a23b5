using Echo.Networking;

namespace Echo.Platform.Systems
{
    /// <summary>
    /// Builds the content operations of an app: each app's system says which operations download
    /// and load its organisation data. Addressable content always starts with the catalog.
    /// </summary>
    public abstract class ContentSystem : EchoSystem
    {
        private const string INDIVIDUAL_STORAGE_NAME = "individual";
        private const string TEAM_STORAGE_NAME = "team";

        public abstract ContentLoadOperation DownloadOrganisationData(UserInOrganization user);

        public virtual ContentLoadOperation LoadOrganisationData(UserInOrganization user)
        {
            ContentLoadOperation loadOperation = new ContentLoadOperation();
            loadOperation.AddOperation(new OrganisationDataLoadOperation(user));
            return loadOperation;
        }

        public virtual ContentLoadOperation DownloadAddressableContent(UserInOrganization user)
        {
            ContentLoadOperation loadOperation = new ContentLoadOperation();
            loadOperation.AddOperation(new AddressableCatalogLoadOperation(user, true));
            return loadOperation;
        }

        public virtual ContentLoadOperation LoadAddressableContent(UserInOrganization user)
        {
            ContentLoadOperation loadOperation = new ContentLoadOperation();
            loadOperation.AddOperation(new AddressableCatalogLoadOperation(user, false));
            return loadOperation;
        }

        /// <summary>
        /// The shared storage of public-storage organisations of one person.
        /// </summary>
        public static string GetDefaultStorageNameForIndividualUser()
        {
            return INDIVIDUAL_STORAGE_NAME;
        }

        /// <summary>
        /// The shared storage of public-storage organisations of a team.
        /// </summary>
        public static string GetDefaultStorageNameForTeamUser()
        {
            return TEAM_STORAGE_NAME;
        }
    }
}
