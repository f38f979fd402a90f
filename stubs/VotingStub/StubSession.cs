// Stand-in for the outside voting systems' servers: not the real services.
namespace VotingStub
{
    /// <summary>
    /// A session of the data file; rid and token are given out at sign-in.
    /// </summary>
    public class StubSession
    {
        public string id { get; set; }
        public string code { get; set; }
        public List<StubUser> users { get; set; }
        public string rid { get; set; }
        public string token { get; set; }
    }
}
