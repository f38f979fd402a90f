using GlobalLib;
using LoggerLib.Helpers;
using Systems.Helpers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each job through EndpointHelper against the stand-in, as a caller uses it.
    /// </summary>
    public class EndpointHelperTests : IClassFixture<StandInFixture>, IDisposable
    {
        private readonly StandInFixture _standIn;
        /// <summary>
        /// GetTempFileName creates the file empty, so reading it works before the first log line is
        /// written. xUnit builds one instance per test, so each test gets its own log, which
        /// Dispose deletes.
        /// </summary>
        private readonly string _logPath = Path.GetTempFileName();
        private readonly EndpointHelper _endpointHelper;

        public EndpointHelperTests(StandInFixture standIn)
        {
            _standIn = standIn;
            _endpointHelper = new EndpointHelper(new LoggerHelper(_logPath));
        }

        public void Dispose()
        {
            File.Delete(_logPath);
        }

        private static JALVIRELSystems system(SystemsNames name)
        {
            return new JALVIRELSystems() { SystemName = name };
        }

        /// <summary>
        /// This polls every 100 ms, at most 100 times, and then returns whatever the log holds. A
        /// line that never arrives therefore fails the assertion after about ten seconds instead of
        /// hanging.
        /// </summary>
        private async Task<string> logAfterWaitingFor(string text)
        {
            for (int waited = 0; waited < 100 && !File.ReadAllText(_logPath).Contains(text); waited++)
                await Task.Delay(100);
            return File.ReadAllText(_logPath);
        }

        [Theory]
        [InlineData(SystemsNames.eSesja, "esesja", "10")]
        [InlineData(SystemsNames.Wza24, "wza24", null)]
        [InlineData(SystemsNames.Rada24, "rada24", null)]
        [InlineData(SystemsNames.Councillo, "councillo", "10")]
        public async Task signsInAndForwardsTwoPilotsVotes(SystemsNames name, string recordedAs, string? recordedGid)
        {
            SystemAuth auth = await _endpointHelper.systemAuthorization(system(name), "1001", "abc123");
            Assert.Equal("ok", auth.Response);
            Assert.Equal("1001", auth.ClientId);
            Assert.False(string.IsNullOrEmpty(auth.Token));
            Assert.False(string.IsNullOrEmpty(auth.SocketAuth));

            // With a count of 0, votesAfter returns at once. The current total then becomes the
            // number of votes to skip, so votes from earlier tests are ignored.
            int before = (await _standIn.votesAfter(0, 0)).Count;
            _endpointHelper.sendDataToSystem(system(name), 1, "1", "10");
            _endpointHelper.sendDataToSystem(system(name), 2, "2", "10");

            // The two sends run concurrently and may arrive in either order, so the votes are
            // sorted by uid. In the data file, pilots 1 and 2 are users 501 and 502.
            var votes = (await _standIn.votesAfter(before, 2)).OrderBy(v => (int)v["uid"]).ToList();
            Assert.Equal(2, votes.Count);
            Assert.Equal(new[] { 501, 502 }, votes.Select(v => (int)v["uid"]));
            Assert.Equal(new[] { "1", "2" }, votes.Select(v => (string)v["vote"]));
            Assert.All(votes, v => Assert.Equal(recordedAs, (string)v["system"]));
            Assert.All(votes, v => Assert.Equal(recordedGid, (string)v["gid"]));
            Assert.Contains("przyjal", await logAfterWaitingFor("przyjal"));
        }

        [Fact]
        public async Task bcfSignsInThroughTheQuizApp()
        {
            SystemAuth auth = await _endpointHelper.systemAuthorization(system(SystemsNames.BCF), "1002", "xyz789");
            Assert.Equal("ok", auth.Response);
            Assert.Equal("1002", auth.ClientId);
            Assert.False(string.IsNullOrEmpty(auth.Token));
        }

        [Theory]
        [InlineData(SystemsNames.eSesja)]
        [InlineData(SystemsNames.Wza24)]
        [InlineData(SystemsNames.Rada24)]
        [InlineData(SystemsNames.Councillo)]
        [InlineData(SystemsNames.BCF)]
        public async Task wrongCodeGivesError(SystemsNames name)
        {
            SystemAuth auth = await _endpointHelper.systemAuthorization(system(name), "1001", "wrong");
            Assert.Equal("error", auth.Response);
        }

        [Theory]
        [InlineData(SystemsNames.eSesja)]
        [InlineData(SystemsNames.Rada24)]
        [InlineData(SystemsNames.Councillo)]
        public async Task pilotNotInLoadedListPostsNothing(SystemsNames name)
        {
            // Pilot 3 is not among the users loaded for this session, so the controller should log
            // and skip the vote.
            Assert.Equal("ok", (await _endpointHelper.systemAuthorization(system(name), "1002", "xyz789")).Response);
            int before = (await _standIn.votesAfter(0, 0)).Count;

            _endpointHelper.sendDataToSystem(system(name), 3, "1", "10");

            Assert.Contains("brak pobranych uzytkownikow", await logAfterWaitingFor("brak pobranych uzytkownikow"));
            // This runs after the log line has appeared, and a count of 0 makes it return at once.
            Assert.Empty(await _standIn.votesAfter(before, 0));
        }

        [Fact]
        public async Task eSesjaVoteSevenIsPostedWithoutGid()
        {
            await _endpointHelper.systemAuthorization(system(SystemsNames.eSesja), "1001", "abc123");
            int before = (await _standIn.votesAfter(0, 0)).Count;

            _endpointHelper.sendDataToSystem(system(SystemsNames.eSesja), 1, "7", "10");

            var vote = Assert.Single(await _standIn.votesAfter(before, 1));
            Assert.Equal("7", (string)vote["vote"]);
            Assert.Null((string)vote["gid"]);
        }

        [Fact]
        public async Task rada24VoteWithAnotherHashStartIsLoggedRefused()
        {
            Environment.SetEnvironmentVariable("RADA24_MD5_START", "other-start");
            EndpointHelper endpointHelper = new EndpointHelper(new LoggerHelper(_logPath));
            Environment.SetEnvironmentVariable("RADA24_MD5_START", "test-start");
            await endpointHelper.systemAuthorization(system(SystemsNames.Rada24), "1001", "abc123");

            endpointHelper.sendDataToSystem(system(SystemsNames.Rada24), 1, "1", "10");

            // The Rada24 log line carries no gid.
            Assert.Contains("Serwer rada24 odrzucil glos aid:1001 pilot:1 glos:1", await logAfterWaitingFor("odrzucil"));
        }
    }
}
