/*
 * Builds the voting systems' addresses from environment variables. Each nested class reads its
 * variables in field initializers, so an instance keeps the values present when it was created,
 * and a later change to a variable reaches only instances created after it.
 */
namespace GlobalLib
{
    /// <summary>
    /// Addresses of the voting systems; each base address is read from its environment variable
    /// when the endpoints object is created.
    /// </summary>
    public class JALVIRELEndpoints
    {
        /// <summary>
        /// A missing variable gives an empty string, so an address falls back to its bare path,
        /// such as "/login" for Councillo.
        /// </summary>
        private static string baseUrl(string name)
        {
            return Environment.GetEnvironmentVariable(name) ?? string.Empty;
        }

        public class QuizEndpoints
        {
            public string _getQuizAuth = baseUrl("QUIZ_URL") + "/auth";
        }

        public class eSesjaEndpoints
        {
            public string _esesjaGetRidUrl = baseUrl("ESESJA_URL") + "/rid?";
            public string _esesjaGetUsersUrl = baseUrl("ESESJA_URL") + "/users?";
            public string _voteEndpoint = baseUrl("ESESJA_URL") + "/vote";
        }

        public class Rada24Endpoints
        {
            public string _getUsersUrl = baseUrl("RADA24_URL") + "/users?";
            public string _voteEndpoint = baseUrl("RADA24_URL") + "/vote";
            /// <summary>
            /// This holds the variable's raw value with no path appended, so unlike the other
            /// fields it is not an address.
            /// </summary>
            public string _md5Start = baseUrl("RADA24_MD5_START");
        }

        public class Wza24Endpoints
        {
            public string _wzaCheckAidUrl = baseUrl("WZA24_URL") + "/checkaid?";
            public string _voteEndpoint = baseUrl("WZA24_URL") + "/vote";
        }

        public class CouncilloEndpoints
        {
            public string _loginUrl = baseUrl("COUNCILLO_URL") + "/login";
            public string _voteEndpoint = baseUrl("COUNCILLO_URL") + "/vote";
        }
    }
}
