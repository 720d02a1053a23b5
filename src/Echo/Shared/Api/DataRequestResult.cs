namespace Echo.Shared.Api
{
    /// <summary>
    /// The outcome of a request that returns data: the data on success, else the error.
    /// </summary>
    public class DataRequestResult<T>
    {
        public bool success;
        public T data;
        public string error;

        public static DataRequestResult<T> CreateSuccess(T data)
        {
            return new DataRequestResult<T> { success = true, data = data };
        }

        public static DataRequestResult<T> CreateError(string error)
        {
            return new DataRequestResult<T> { success = false, error = error };
        }
    }
}
