namespace Echo.Shared.Api
{
    /// <summary>
    /// The outcome of a request: success, or the error that stopped it.
    /// </summary>
    public class RequestResult
    {
        public bool success;
        public string error;

        public static RequestResult CreateSuccess()
        {
            return new RequestResult { success = true };
        }

        public static RequestResult CreateError(string error)
        {
            return new RequestResult { success = false, error = error };
        }
    }
}
