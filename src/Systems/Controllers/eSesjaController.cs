/*
 * Logs in against the endpoints in _endpoints, loads the user list that links pilot numbers to
 * user IDs, and posts votes as form data in the background. getRidFromEsesja must run first. It
 * stores aid and tk in static fields and, through getUsersFromEsesja and mapUsersFromEsesja, fills
 * the static _users list that sendVoteToDb searches by micid. send starts sendVoteToDb on the
 * thread pool without waiting, so a vote's outcome reaches only the log. All this state is static,
 * so every instance sees the last login and user list.
 */
using GlobalLib;
using Newtonsoft.Json;
using Systems.Models;
using LoggerLib.Helpers;
using System.Linq;


namespace Systems.Controllers
{
    internal class eSesjaController
    {
        /// <summary>
        /// The list is replaced on every user fetch, not appended to. While it is empty,
        /// sendVoteToDb finds no user and sends nothing.
        /// </summary>
        private static List<eSesjaUser> _users = new List<eSesjaUser>();
        private static JALVIRELEndpoints.eSesjaEndpoints _endpoints;
        private static string _token = string.Empty;
        private static string _clientId = string.Empty;
        public ILoggerHelper _logger;

        public eSesjaController(ILoggerHelper logger)
        {
            _endpoints = new JALVIRELEndpoints.eSesjaEndpoints();
            _logger = logger;
        }

        //-------------------------------------------------------------------- <PUBLIC METHODS> ----------------------------------------------------------------------

        public async Task<SystemAuth> getRidFromEsesja(string aid, string tk)
        {
            SystemAuth sysAuth = new ();
            try
            {
                using HttpClient client = new HttpClient();
                // The query is built by plain concatenation, with aid and tk appended as they are
                // after the URL held in _esesjaGetRidUrl.
                HttpResponseMessage response = await client.GetAsync(_endpoints._esesjaGetRidUrl + "id=" + aid + "&kod=" + tk);
                // A non-2xx status throws here and ends in the catch, which sets only Response to
                // "error".
                response.EnsureSuccessStatusCode();
                string responseBody = await response.Content.ReadAsStringAsync();
                client.Dispose();

                // A refusal comes back as the literal body "error". tk and aid are still echoed
                // back, but SocketAuth is left empty.
                if(responseBody == "error")
                {
                    sysAuth.Response = "error";
                    sysAuth.Token = tk;
                    sysAuth.SocketAuth = string.Empty;
                    sysAuth.ClientId = aid;
                    return sysAuth;
                }
                // These are stored before the user list is fetched, so send uses them even if that
                // fetch then fails.
                _token = tk;
                _clientId = aid;

                sysAuth.Response = "ok";
                sysAuth.Token = tk;
                // Any body other than "error" is passed on unchanged as the socket auth value.
                sysAuth.SocketAuth = responseBody;
                sysAuth.ClientId = aid;

                string output = await getUsersFromEsesja(aid, tk);

                // When the user fetch fails, the reply carries Response "error" but keeps Token,
                // SocketAuth and ClientId filled.
                if (output == "ok")
                    return sysAuth;

                sysAuth.Response = "error";
                return sysAuth;
            }
            catch (Exception ex)
            {
                _logger.logErrorToFile(ex, "Blad getRidFromEsesja");
                sysAuth.Response = "error";
                return sysAuth;
            }
        }
        
        public void send(int pilotId, string vote, string gid)
        {
            try
            {
                // Not awaited: send returns at once, sendVoteToDb's own catch handles its errors,
                // and its result is discarded.
                Task.Run(async () =>
                {
                    await sendVoteToDb(pilotId, vote, _clientId, _token, gid); 
                });
            }
            catch (Exception ex)
            {
                _logger.logErrorToFile(ex, "Blad send");
            }
        }

        //----------------------------------------------------------------- </PUBLIC METHODS> ------------------------------------------------------------------------

        //--------------------------------------------------------------- <PRIVATE METHODS> --------------------------------------------------------------------------

        /// <summary>
        /// Metoda do pobrania uzytkownikow
        /// </summary>
        /// <param name="aid"></param>
        /// <param name="tk"></param>
        /// <returns>string "ok" - pobranie udane; string "error" - bledy we wszelki innych przypadkach</returns>
        private async Task<string> getUsersFromEsesja(string aid, string tk)
        {
            // Cleared before the request, so any failure below leaves an empty list rather than
            // the previous one.
            _users = new List<eSesjaUser>();
            try
            {
                using HttpClient client = new HttpClient();
                // Compared with the rid request, the only extra query field is piloty=1.
                HttpResponseMessage response = await client.GetAsync(_endpoints._esesjaGetUsersUrl + "id=" + aid + "&kod=" + tk + "&piloty=1");
                response.EnsureSuccessStatusCode();

                string responseBody = await response.Content.ReadAsStringAsync();
                client.Dispose();

                // A literal "error" body leaves _users empty and makes getRidFromEsesja report an
                // error.
                if(responseBody == "error")
                {
                    return "error";
                }

                // A body that fails to map still yields "ok" here, with an empty list.
                _users = mapUsersFromEsesja(responseBody);

                return "ok";
            }
            catch (Exception ex)
            {
                _logger.logErrorToFile(ex, "Blad getUsersFromEsesja");
                return "error";
            }
        }

        /// <summary>
        /// Metoda do mapowania list uzytkownikow z esesji
        /// </summary>
        /// <param name="users"></param>
        /// <returns></returns>
        private List<eSesjaUser> mapUsersFromEsesja(string users)
        {
            try
            {
                var obj = JsonConvert.DeserializeObject(users);
                // Expects a JSON object whose list property holds the users. The dynamic call
                // resolves to JToken.ToObject, and any exception during parsing or conversion is
                // caught below and gives an empty list.
                return ((dynamic)obj).list.ToObject<List<eSesjaUser>>();
            }
            catch(Exception ex)
            {
                _logger.logErrorToFile(ex, "Blad mapUsersFromEsesja");
                return new List<eSesjaUser>();
            }
        }

        /// <summary>
        /// Metoda wysylajaca glos do bazy danych esesji
        /// </summary>
        /// <param name="aid"></param>
        /// <param name="tk"></param>
        /// <param name="pilotId"></param>
        /// <param name="vote"></param>
        /// <returns></returns>
        private async Task<string> sendVoteToDb(int pilotId, string vote, string aid, string tk, string gid)
        {
            try
            {
                using HttpClient client = new HttpClient();

                // Takes the first user whose micid equals the pilot number. If micid values
                // repeat, only that first user is used.
                eSesjaUser? user = _users.Where(x => x.micid == pilotId).FirstOrDefault();
                if (user == null)
                {
                    // Logged as info, not as an error, and no request is sent.
                    _logger.logInfoToFile("Blad - brak pobranych uzytkownikow z esesji");
                    return "error";
                }

                string uid = user.uid.ToString();

                // Example: pilotId 3 matches a user with uid 12, with vote "1" and gid "5". This
                // posts id=aid, kod=tk, uid=12, typ=1 and gid=5.
                Dictionary<string, string> parameters = new Dictionary<string, string>
                {
                    { "id", aid },
                    { "kod", tk },
                    { "uid", uid},
                    { "typ", vote }
                };

                // For vote "7" the gid field is left out of the form.
                if (vote != "7")
                {
                    parameters.Add("gid", gid);
                }

                var encodedContent = new FormUrlEncodedContent(parameters);
                // The status code is not checked; the body is read whatever the status.
                var response = await client.PostAsync(_endpoints._voteEndpoint, encodedContent);

                string result = await response.Content.ReadAsStringAsync();

                // Vote "7" is never logged. For other votes, only the exact body "ok" counts as
                // accepted.
                if (vote != "7")
                {
                    string info = string.Empty;
                    if (result == "ok")
                    {
                        info = "przyjal";
                    }
                    else
                    {
                        info = "odrzucil";
                    }
                    _logger.logInfoToFile($"Serwer esesji {info} glos aid:{aid} gid:{gid} pilot:{pilotId} glos:{vote}");
                }

                return result;
            }
            catch (Exception ex)
            {
                _logger.logErrorToFile(ex, "Blad sendVoteToDb");
                // An exception gives an empty string, which differs from the "error" returned for
                // a missing user.
                return string.Empty;
            }
        }

        //--------------------------------------------------------------- </PRIVATE METHODS> --------------------------------------------------------------------------
    }
}
