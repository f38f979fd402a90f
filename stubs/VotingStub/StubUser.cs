// Stand-in for the outside voting systems' servers: not the real services.
namespace VotingStub
{
    /// <summary>
    /// A session's participant: micid is the pilot, token is part of the Rada24 vote hash.
    /// </summary>
    public class StubUser
    {
        public int micid { get; set; }
        public int uid { get; set; }
        public string user { get; set; }
        public string token { get; set; }
    }
}
