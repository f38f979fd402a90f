using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using VotingStub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs the stand-in on a free loopback port and points the library's settings at it.
    /// </summary>
    public class StandInFixture : IAsyncLifetime
    {
        public WebApplication _app;
        public string _url;

        public async Task InitializeAsync()
        {
            Environment.SetEnvironmentVariable("RADA24_MD5_START", "test-start");
            _app = StandIn.build(new[] { "--urls", "http://127.0.0.1:0" });
            await _app.StartAsync();
            _url = _app.Urls.First();
            foreach (string system in new[] { "ESESJA", "WZA24", "RADA24", "QUIZ", "COUNCILLO" })
                Environment.SetEnvironmentVariable(system + "_URL", _url + "/" + system.ToLower());
        }

        public async Task DisposeAsync()
        {
            await _app.StopAsync();
        }

        /// <summary>
        /// Votes the stand-in recorded after the first skip ones, once there are count of them or
        /// ten seconds have passed.
        /// </summary>
        public async Task<List<JsonNode>> votesAfter(int skip, int count)
        {
            using HttpClient client = new HttpClient();
            List<JsonNode> votes;
            int waited = 0;
            do
            {
                if (waited++ > 0)
                    await Task.Delay(100);
                votes = JsonNode.Parse(await client.GetStringAsync(_url + "/votes")).AsArray().Skip(skip).ToList();
            } while (votes.Count < count && waited < 100);
            return votes;
        }
    }
}
