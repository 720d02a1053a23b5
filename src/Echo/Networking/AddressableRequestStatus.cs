/*
 * Describes an addressable request at one moment: whether it has finished, how far it has got and
 * its RequestResult, built through three factory methods.
 */
using Echo.Shared.Api;

namespace Echo.Networking {
    public struct AddressableRequestStatus {
        public bool isDone;
        public float percentageComplete;
        public RequestResult result;


        /// <summary>
        /// Error and success both mark the request done at 1.0 complete, so only the result tells
        /// them apart.
        /// </summary>
        public static AddressableRequestStatus CreateError(string reason) {
            return new () {
                isDone = true,
                percentageComplete = 1.0f,
                result = RequestResult.CreateError(reason)
            };
        }

        public static AddressableRequestStatus CreateSuccess() {
            return new () {
                isDone = true,
                percentageComplete = 1.0f,
                result = RequestResult.CreateSuccess()
            };
        }

        /// <summary>
        /// In-progress statuses carry a success result, so result.success only reflects the outcome
        /// once isDone is true.
        /// </summary>
        public static AddressableRequestStatus CreateProgress(float percentageComplete) {
            return new () {
                isDone = false,
                percentageComplete = percentageComplete,
                result = RequestResult.CreateSuccess()
            };
        }
    }
}
