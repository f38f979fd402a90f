/*
 * Logs a client in by posting its credentials as JSON to the endpoint in _endpoints._getQuizAuth
 * and turns the reply into a SystemAuth. authQuizApp builds a QuizLoginUser from aid and tk, and
 * GetRequest wraps it in an HttpRequestMessage. On a success status the token property is read
 * from the JSON reply. No login state is kept between calls.
 */
using GlobalLib;
using LoggerLib.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SystemsEndpointsLib.Models;
using System.Text;

namespace Systems.Controllers
{
    internal class QuizController
    {
        public ILoggerHelper _logger;
        /// <summary>
        /// Static, so every instance shares one endpoint object, and each constructor call replaces
        /// it.
        /// </summary>
        private static JALVIRELEndpoints.QuizEndpoints _endpoints;
        public QuizController(ILoggerHelper logger)
        {
            _endpoints = new JALVIRELEndpoints.QuizEndpoints();
            _logger = logger;
        }


        public async Task<SystemAuth> authQuizApp(string aid, string tk)
        {
            SystemAuth sysAuth = new();
            try
            {
                QuizLoginUser login = new QuizLoginUser()
                {
                    LanguageID = 0,
                    Login = aid,
                    Password = tk
                };

                using HttpClient client = new HttpClient();
                var requestMessage = GetRequest(_endpoints._getQuizAuth, HttpMethod.Post, login);
                var result = await client.SendAsync(requestMessage);
                var res = await result.Content.ReadAsStringAsync();

                // Only a 2xx status is parsed; any other status gives Response "error" with no
                // token.
                if (result.IsSuccessStatusCode)
                {
                    JObject data = (JObject)JsonConvert.DeserializeObject(res);
                    sysAuth.Response = "ok";
                    // A reply that is not a JSON object throws at the cast above and ends in the
                    // catch. The token is the only value taken from the reply; SocketAuth and
                    // ClientId both get the caller's aid.
                    sysAuth.Token = data["token"].Value<string>();
                    sysAuth.SocketAuth = aid;
                    sysAuth.ClientId = aid;
                    return sysAuth;
                }
                else
                {
                    sysAuth.Response = "error";
                    return sysAuth;
                }
            }
            catch (Exception ex)
            {
                _logger.logErrorToFile(ex, "Blad authQuizApp");
                sysAuth.Response = "error";
                return sysAuth;
            }
        }

        /// <summary>
        /// The class constraint lets obj default to null, and then the request is sent with no
        /// body.
        /// </summary>
        private HttpRequestMessage GetRequest<T>(string endpoint, HttpMethod method, T obj = null) where T : class
        {
            var request = new HttpRequestMessage(method, endpoint);

            if (obj != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json");
            }
            return request;
        }
    }
}
