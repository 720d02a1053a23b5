using System;
using Newtonsoft.Json.Linq;

namespace Echo.Shared.Api
{
    /// <summary>
    /// Tells the backend whose data a request is about: the user's organisation and its storage.
    /// </summary>
    [Serializable]
    public class DatabaseConnectionParameters
    {
        public string organization;
        public string storage;

        public DatabaseConnectionParameters(UserInOrganization user)
        {
            organization = user.organization;
            storage = user.storage;
        }

        public JObject ToJObject()
        {
            return JObject.FromObject(this);
        }
    }
}
