/*
 * Loads a user list from the endpoints in _endpoints and sends votes signed with an MD5 hash.
 * getUsers must run first: it stores aid in _aid and fills the static _users list through
 * mapUsers, and sendVoteToDb searches that list by micid. For each vote, sendVoteToDb draws a
 * random six-digit number and has createMD5 hash the prefix _endpoints._md5Start, the user's uid
 * and token, the vote and that number. It then posts uid, number and hash as form data. send runs
 * this on the thread pool without waiting, so outcomes reach only the log.
 */
using GlobalLib;
using LoggerLib.Helpers;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Text;
using Systems.Models;

namespace Systems.Controllers
{
    /// <summary>
    /// Klasa do kontroler rada24
    /// </summary>
    internal class rada24Controller
    {
        private static List<Rada24User> _users = new List<Rada24User>();
        private static string _aid = string.Empty;
        private static JALVIRELEndpoints.Rada24Endpoints _endpoints;
        public ILoggerHelper _logger;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public rada24Controller(ILoggerHelper logger)
        {
            _endpoints = new JALVIRELEndpoints.Rada24Endpoints();
            _logger = logger;
        }
        /// <summary>
        /// Metoda do pobrania uzytkownikow
        /// </summary>
        /// <param name="aid"></param>
        /// <param name="tk"></param>
        /// <returns>SystemAuth z Response "ok" - pobranie udane; "error" - bledy we wszelki innych przypadkach</returns>
        public async Task<SystemAuth> getUsers(string aid, string tk)
        {
            // Cleared first, so a failed fetch leaves no users, and later votes stop at the user
            // lookup.
            _users = new List<Rada24User>();
            SystemAuth sysAuth = new SystemAuth();
            try
            {
                using HttpClient client = new HttpClient();
                HttpResponseMessage response = await client.GetAsync(_endpoints._getUsersUrl + "id=" + aid + "&kod=" + tk);
                response.EnsureSuccessStatusCode();

                string responseBody = await response.Content.ReadAsStringAsync();
                client.Dispose();

                // A literal "error" body fails the login. A non-2xx status has already thrown
                // above and ends in the catch.
                if(responseBody == "error")
                {
                    sysAuth.Response = "error";
                    return sysAuth;
                }

                // _aid is used only in the vote log line. tk is returned but not stored; votes are
                // signed with each user's own token instead.
                _aid = aid;
                // A body that cannot be mapped still gives Response "ok", with an empty list.
                _users = mapUsers(responseBody);

                sysAuth.Response = "ok";
                sysAuth.Token = tk;
                sysAuth.SocketAuth = aid ;
                sysAuth.ClientId = aid;

                return sysAuth;
            }
            catch(Exception ex) 
            {
                _logger.logErrorToFile(ex, "Blad getUsers");
                sysAuth.Response = "error";
                return sysAuth;
            }
        }

        /// <summary>
        /// Metoda do mapowania list uzytkownikow
        /// </summary>
        /// <param name="users"></param>
        /// <returns></returns>
        private List<Rada24User> mapUsers(string users)
        {
            try
            {
                var obj = JsonConvert.DeserializeObject(users);
                // Expects a JSON object with a list property. Any exception while reading or
                // converting it gives an empty list.
                return ((dynamic)obj).list.ToObject<List<Rada24User>>();
            }
            catch (Exception ex)
            {
                _logger.logErrorToFile(ex, "Blad mapUsers");
                return new List<Rada24User>();
            }
        }

        /// <summary>
        /// Metoda wysylajaca glos do system
        /// </summary>
        /// <param name="pilotId"></param>
        /// <param name="vote"></param>
        public void send(int pilotId, string vote)
        {
            try
            {
                // Not awaited: errors inside are handled by sendVoteToDb, and its result is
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

        //----------metody pomocnicze----------
        private string createMD5(Rada24User user, string vote, int number)
        {
            try
            { 
                using (MD5 md5 = MD5.Create())
                {
                    // Example: uid 12, vote "1" and number 123456 hash _md5Start followed by "12",
                    // the user's token, "1" and "123456", with no separators.
                    string concat = _endpoints._md5Start + user.uid.ToString() + user.token + vote + number.ToString();
                    byte[] inputBytes = Encoding.UTF8.GetBytes(concat);
                    byte[] hashBytes = md5.ComputeHash(inputBytes);
                    // BitConverter gives pairs such as "0A-FF". Removing the dashes and lowering
                    // the case gives "0aff", so an MD5 hash becomes 32 hex characters.
                    string hashString = BitConverter.ToString(hashBytes).Replace("-", string.Empty);
                    return hashString.ToLower();
                }
            }catch(Exception ex)
            {
                _logger.logErrorToFile(ex, "Blad createMD5");
                // An empty string means failure, and sendVoteToDb checks for it.
                return string.Empty;
            }
        }

        private async Task<string> sendVoteToDb(int pilotId, string vote)
        {
            try
            {
                // The upper bound is exclusive, so number runs from 100000 to 999998 and always
                // has six digits.
                int number = RandomNumberGenerator.GetInt32(100000, 999999);

                using HttpClient client = new HttpClient();
                
                Rada24User? user = _users.Where(x => x.micid == pilotId).FirstOrDefault();
                if (user == null)
                {
                    _logger.logInfoToFile("Blad - brak pobranych uzytkownikow z rada24");
                    return "error";
                }

                string? md5 = createMD5(user, vote, number);
                if (string.IsNullOrEmpty(md5))
                    return "error";

                // The vote is not a form field of its own; it reaches the server only through the
                // hash.
                Dictionary<string, string> parameters = new Dictionary<string, string>
                {
                    { "uid", user.uid.ToString() },
                    { "number", number.ToString() },
                    { "md5", md5 }
                };

                var encodedContent = new FormUrlEncodedContent(parameters);
                // The status code is not checked; the body is read as the result.
                var response = await client.PostAsync(_endpoints._voteEndpoint, encodedContent);

                string result = await response.Content.ReadAsStringAsync();

                // Vote "7" is not logged. For other votes, only the exact body "ok" counts as
                // accepted.
                if (vote != "7")
                {
                    string info = string.Empty;
                    if (result == "ok")
                        info = "przyjal";
                    else
                        info = "odrzucil";

                    _logger.logInfoToFile($"Serwer rada24 {info} glos aid:{_aid} pilot:{pilotId} glos:{vote}");
                }


                return result;

            }
            catch (Exception ex)
            {
                _logger.logErrorToFile(ex, "Blad sendVoteToDb");
                // An exception yields an empty string, while a missing user or an empty hash
                // yields "error".
                return string.Empty;
            }
        }
    }
}
