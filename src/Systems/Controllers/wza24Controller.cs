/*
 * Checks a client's aid and code against the endpoint in _endpoints, then posts votes as form
 * data. Both steps read a JSON reply with a result property. checkAidInDb stores the token and aid
 * in static fields only when result is "ok", and sendVoteToDb sends those stored values with every
 * vote, so a successful check must come first. No user list is kept: the pilot number goes to the
 * server unchanged as pid. send runs the vote in the background without waiting.
 */
using GlobalLib;
using LoggerLib.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace Systems.Controllers
{
    /// <summary>
    /// Klasa do obsugi wza24
    /// </summary>
    internal class wza24Controller
    {
        private static string _token = string.Empty;
        private static string _clientId = string.Empty;
        private static JALVIRELEndpoints.Wza24Endpoints _endpoints;
        public ILoggerHelper _logger;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public wza24Controller(ILoggerHelper logger)
        {
            _endpoints = new JALVIRELEndpoints.Wza24Endpoints();
            _logger = logger;
        }


        /// <summary>
        /// Metoda sprawdzajaca czy aid istnieje w bazie danych
        /// </summary>
        /// <param name="aid"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<SystemAuth> checkAidInDb(string aid, string token)
        {
            SystemAuth sysAuth = new SystemAuth();
            try
            {
                using HttpClient client = new HttpClient();
                // code comes before aid in the query, and both are appended as they are.
                HttpResponseMessage response = await client.GetAsync(_endpoints._wzaCheckAidUrl + "code=" + token + "&aid=" + aid);
                response.EnsureSuccessStatusCode();

                string responseBody = await response.Content.ReadAsStringAsync();
                client.Dispose();

                var reponseData = JObject.Parse(responseBody);
                // A body that is not JSON throws at the parse, and a reply without a result
                // property throws here. Both end in the catch as "error".
                string res = reponseData["result"].ToString();

                if (res == "ok")
                {
                    // Set only on success, so a failed check leaves the previous login in place
                    // for later votes.
                    _token = token;
                    _clientId = aid;
                    sysAuth.Response = "ok";
                    sysAuth.Token = token;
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
                _logger.logErrorToFile(ex,"Blad checkAidInDb");
                sysAuth.Response = "error";
                return sysAuth;
            }
        }

        /// <summary>
        /// Metoda wywolujaca asynchroniczna metode wysylajaca glos do bazy danych
        /// </summary>
        /// <param name="pilotId"></param>
        /// <param name="vote"></param>
        public void send(int pilotId, string vote)
        {
            try
            {
                // Not awaited: sendVoteToDb's own catch handles its errors, and its result is
                // discarded.
                Task.Run(async () =>
                {
                    await sendVoteToDb(pilotId, vote);
                });
            }
            catch (Exception ex)
            {
                _logger.logErrorToFile(ex, "Blad send");
            }
        }

        //------------metody pomocnicze--------------
        private async Task<string> sendVoteToDb(int pilotId, string vote)
        {
            try
            {
                using HttpClient client = new HttpClient();

                // Before any successful check, _token and _clientId are empty strings and are sent
                // as such.
                Dictionary<string, string> parameters = new Dictionary<string, string>
                {
                    { "pid", pilotId.ToString() },
                    { "button", vote },
                    { "code", _token },
                    { "aid", _clientId }
                };

                var encodedContent = new FormUrlEncodedContent(parameters);
                var response = await client.PostAsync(_endpoints._voteEndpoint, encodedContent);

                string result = await response.Content.ReadAsStringAsync();

                var respData = JObject.Parse(result);
                // Only the result property is returned. A non-JSON body throws and returns an
                // empty string with no accept or reject log line.
                string resultJson = respData["result"].ToString();

                // Vote "7" is not logged. For other votes, only a result of "ok" counts as
                // accepted.
                if (vote != "7")
                {
                    string info = string.Empty;
                    if (resultJson == "ok")
                    {
                        info = "przyjal";
                    }
                    else
                    {
                        info = "odrzucil";
                    }
                    _logger.logInfoToFile($"Serwer wza24 {info} glos aid:{_clientId} pilot:{pilotId} glos:{vote}");
                }

                return resultJson;

            }
            catch (Exception ex)
            {
                _logger.logErrorToFile(ex, "Blad sendVoteToDb");
                return string.Empty;
            }
        }
    }
}
