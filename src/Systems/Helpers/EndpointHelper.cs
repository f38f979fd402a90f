/*
 * Routes login and vote requests to the controller for the system named in
 * JALVIRELSystems.SystemName. The constructor creates one instance of each controller, all with
 * the same logger. The four controllers in Systems.Controllers keep their login and user data in
 * static fields, so that data is shared by every helper. For those controllers,
 * systemAuthorization must succeed before sendDataToSystem can deliver votes, because sending uses
 * the credentials and user lists stored during login.
 */
using GlobalLib;
using LoggerLib.Helpers;
using Systems.Controllers;

namespace Systems.Helpers
{
    /// <summary>
    /// Klasa do obslugi endpointow
    /// </summary>
    public class EndpointHelper : IEndpointHelper
    {
        public ILoggerHelper _logger;
        private rada24Controller Rada24 = null;
        private wza24Controller Wza24 = null;
        private QuizController Quiz = null;
        private eSesjaController eSesja = null;
        private SystemsEndpointsLib.Controllers.CouncilloController councillo = null;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="logger"></param>
        public EndpointHelper(ILoggerHelper logger)
        {
            Rada24 = new rada24Controller(logger);
            Wza24 = new wza24Controller(logger);
            Quiz = new QuizController(logger);
            eSesja = new eSesjaController(logger);
            councillo = new SystemsEndpointsLib.Controllers.CouncilloController(logger);
            _logger = logger;
        }

        /// <summary>
        /// Metoda do wysylania glosu do wskazanego systemu
        /// </summary>
        /// <param name="systems"></param>
        /// <param name="pilotId"></param>
        /// <param name="vote"></param>
        public void sendDataToSystem(JALVIRELSystems systems, int pilotId, string vote, string gid)
        {
            // The rada24, wza24 and eSesja send methods start their work in the background and
            // return. This catch therefore does not see failures of their vote requests.
            try
            {
                // Only eSesja and Councillo receive gid. For BCF and unknown names, the vote is
                // dropped without any log entry.
                switch (systems.SystemName)
                {
                    case SystemsNames.eSesja:
                        eSesja.send(pilotId, vote, gid);
                        break;
                    case SystemsNames.Wza24:
                        Wza24.send(pilotId, vote);
                        break;
                    case SystemsNames.Rada24:
                        Rada24.send(pilotId, vote);
                        break;
                    case SystemsNames.Councillo:
                        councillo.send(pilotId, vote, gid);
                        break;
                    case SystemsNames.BCF:
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.logErrorToFile(ex, "Blad sendDataToSystem");
            }
        }

        /// <summary>
        /// Metoda autoryzacji w danym systemie
        /// </summary>
        /// <param name="systems"></param>
        /// <param name="clientId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<SystemAuth> systemAuthorization(JALVIRELSystems systems, string clientId, string token)
        {
            try
            {
                switch (systems.SystemName)
                {
                    case SystemsNames.eSesja:
                        return await eSesja.getRidFromEsesja(clientId, token);
                    case SystemsNames.Wza24:
                        return await Wza24.checkAidInDb(clientId, token);
                    case SystemsNames.Rada24:
                        return await Rada24.getUsers(clientId, token);
                    case SystemsNames.Councillo:
                        return await councillo.getUsers(clientId, token);
                    case SystemsNames.BCF:
                        // BCF logs in through QuizController, although sendDataToSystem forwards
                        // no BCF votes.
                        return await Quiz.authQuizApp(clientId, token);
                    default:
                        // An unknown system name gets Response "error" with no other field set.
                        SystemAuth sysAuthDef = new();
                        sysAuthDef.Response = "error";
                        return sysAuthDef;
                }
            }
            catch (Exception ex)
            {
                _logger.logErrorToFile(ex, "Blad systemAuthorization");
                SystemAuth sysAuth = new();
                sysAuth.Response = "error";
                return sysAuth;
            }
        }
    }
}
