/*
 * Signs in to Councillo and forwards pilot votes to it. getUsers posts the login and code, and on
 * success stores the session token, the client id and the user list in static fields that every
 * instance shares. A vote can only be sent after such a sign-in. send starts sendVoteToDb in the
 * background and returns at once. sendVoteToDb maps the pilot to a user, encrypts the vote with a
 * key derived from the stored token, posts it with that token as bearer and logs whether the
 * server took it.
 */
using GlobalLib;
using LoggerLib.Helpers;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Text;
using SystemsEndpointsLib.Models;

namespace SystemsEndpointsLib.Controllers
{
    /// <summary>
    /// Klasa do obslugi councillo; the last successful sign-in sets the session token and user
    /// list used by every vote.
    /// </summary>
    internal class CouncilloController
    {
        /// <summary>
        /// These are static, so every instance sees the state of the last sign-in. A failed sign-in
        /// empties the user list but keeps the earlier token and client id.
        /// </summary>
        private static List<CouncilloUser> _users = new List<CouncilloUser>();
        private static string _token = string.Empty;
        private static string _clientId = string.Empty;
        /// <summary>
        /// Each constructor call replaces this shared field, so every instance uses the addresses
        /// read when the newest one was built.
        /// </summary>
        private static JALVIRELEndpoints.CouncilloEndpoints _endpoints;
        public ILoggerHelper _logger;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public CouncilloController(ILoggerHelper logger)
        {
            _endpoints = new JALVIRELEndpoints.CouncilloEndpoints();
            _logger = logger;
        }

        /// <summary>
        /// Metoda logowania i pobrania uzytkownikow
        /// </summary>
        /// <param name="aid"></param>
        /// <param name="tk"></param>
        /// <returns>SystemAuth z Response "ok" - logowanie udane; "error" - bledy we wszelki innych przypadkach</returns>
        public async Task<SystemAuth> getUsers(string aid, string tk)
        {
            // The list is cleared before the request. A sign-in that fails or throws therefore
            // leaves no users, and votes sent until the next success post nothing.
            _users = new List<CouncilloUser>();
            SystemAuth sysAuth = new SystemAuth();
            try
            {
                using HttpClient client = new HttpClient();
                CouncilloLoginObject login = new CouncilloLoginObject()
                {
                    login = aid,
                    token = tk
                };
                var content = new StringContent(JsonConvert.SerializeObject(login), Encoding.UTF8, "application/json");
                // A non-success status does not throw here. The body is still read, and only
                // isSuccess equal to true counts as a successful sign-in. A body that is not JSON
                // ends in the catch block.
                HttpResponseMessage response = await client.PostAsync(_endpoints._loginUrl, content);

                string responseBody = await response.Content.ReadAsStringAsync();

                CouncilloLoginResponse res = JsonConvert.DeserializeObject<CouncilloLoginResponse>(responseBody);
                if (res.isSuccess != true)
                {
                    sysAuth.Response = "error";
                    return sysAuth;
                }

                _token = res.data.token;
                _clientId = aid;
                _users = res.data.users;

                sysAuth.Response = "ok";
                sysAuth.Token = res.data.token;
                // SocketAuth and ClientId are both the login that was passed in.
                sysAuth.SocketAuth = aid;
                sysAuth.ClientId = aid;
                return sysAuth;
            }
            catch (Exception ex)
            {
                _logger.logErrorToFile(ex, "Blad getUsers");
                sysAuth.Response = "error";
                return sysAuth;
            }
        }

        /// <summary>
        /// Metoda wysylajaca glos do systemu
        /// </summary>
        /// <param name="pilotId"></param>
        /// <param name="vote"></param>
        /// <param name="gid"></param>
        public void send(int pilotId, string vote, string gid)
        {
            try
            {
                // The task is not awaited, so this catch sees only a failure to start it.
                // sendVoteToDb handles its own errors, and the outcome of a vote appears only in
                // the log.
                Task.Run(async () =>
                {
                    await sendVoteToDb(pilotId, vote, gid);
                });
            }
            catch (Exception ex)
            {
                _logger.logErrorToFile(ex, "Blad send");
            }
        }

        //----------metody pomocnicze----------

        /// <summary>
        /// Base64 of a random IV followed by the AES-256-CBC ciphertext; the key is SHA-256 of the
        /// session token.
        /// </summary>
        private string encrypt(string data)
        {
            using (Aes aes = Aes.Create())
            {
                // The SHA-256 hash gives a 32-byte key, hence AES-256. Aes.Create supplies a
                // random 16-byte IV. For example, 20 bytes of JSON pad to 32 bytes of ciphertext,
                // and with the IV that makes 48 bytes, or 64 Base64 characters.
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(_token));
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(data), aes.IV);
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        private async Task<string> sendVoteToDb(int pilotId, string vote, string gid)
        {
            try
            {
                using HttpClient client = new HttpClient();

                // Pilots are matched on assignDeviceCode. If no user matches, which is also the
                // case before any sign-in, the method logs and returns "error" without making a
                // request.
                CouncilloUser? user = _users.Where(x => x.assignDeviceCode == pilotId).FirstOrDefault();
                if (user == null)
                {
                    _logger.logInfoToFile("Blad - brak pobranych uzytkownikow z councillo");
                    return "error";
                }

                // A vote that is not an integer makes int.Parse throw, which leads to the catch
                // block. A gid that is not a number, such as "", is sent as null, while "10" is
                // sent as 10.
                CouncilloVote councilloVote = new CouncilloVote()
                {
                    uid = user.id,
                    id = int.Parse(vote),
                    gid = int.TryParse(gid, out int gidNumber) ? gidNumber : null
                };
                CouncilloVoteEncrypt encrypted = new CouncilloVoteEncrypt()
                {
                    encryptedData = encrypt(JsonConvert.SerializeObject(councilloVote))
                };

                var request = new HttpRequestMessage(HttpMethod.Post, _endpoints._voteEndpoint);
                // The token from the last successful getUsers serves as both bearer and key
                // source. A later sign-in changes both for every vote sent after it.
                request.Headers.Add("Authorization", "Bearer " + _token);
                request.Content = new StringContent(JsonConvert.SerializeObject(encrypted), Encoding.UTF8, "application/json");
                var response = await client.SendAsync(request);

                string result = await response.Content.ReadAsStringAsync();
                // The reply is read with the login response type, and only its isSuccess field is
                // used.
                CouncilloLoginResponse res = JsonConvert.DeserializeObject<CouncilloLoginResponse>(result);
                bool accepted = res.isSuccess == true;

                // A vote of "7" is never logged, whether it was accepted or not.
                if (vote != "7")
                {
                    string info = accepted ? "przyjal" : "odrzucil";
                    _logger.logInfoToFile($"Serwer councillo {info} glos aid:{_clientId} gid:{gid} pilot:{pilotId} glos:{vote}");
                }

                return accepted ? "ok" : "error";
            }
            catch (Exception ex)
            {
                _logger.logErrorToFile(ex, "Blad sendVoteToDb");
                // Here an exception gives an empty string, not "error"; send discards the result
                // either way.
                return string.Empty;
            }
        }
    }
}
