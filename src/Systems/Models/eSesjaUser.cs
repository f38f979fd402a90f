/*
 * One entry of the list that eSesjaController.mapUsersFromEsesja parses; micid is matched against
 * pilotId.
 */
namespace Systems.Models
{
    internal class eSesjaUser
    {
        public int micid {  get; set; }
        public int uid { get; set; }
        public string user { get; set; }
    }
}
