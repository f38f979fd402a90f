/*
 * One entry of the list that rada24Controller.mapUsers parses; micid is matched against pilot
 * numbers.
 */
namespace Systems.Models
{
    internal class Rada24User
    {
        public int micid { get; set; }
        public int uid { get; set; }
        public string user { get; set; }
        public string token { get; set; }
    }
}
