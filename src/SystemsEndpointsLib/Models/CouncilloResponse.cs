/*
 * Classes for deserializing a JSON response: status flags, an alert with title and message, and a
 * data block with aid, token and a users list. The numbers and flags are nullable, so values
 * missing from the JSON stay null instead of becoming 0 or false.
 */
namespace SystemsEndpointsLib.Models
{
    public class CouncilloLoginResponse
    {
        public int? statusCode { get; set; }
        public bool? isSuccess { get; set; }
        public bool? isPartialSuccess { get; set; }
        public bool? isError { get; set; }
        public Alert alert { get; set; }
        public Data data { get; set; }
    }

    public class Data
    {
        public int? aid { get; set; }
        public string token { get; set; }
        public List<CouncilloUser> users { get; set; }
    }

    public class Alert
    {
        public string title { get; set; }
        public string message { get; set; }
    }
    public class CouncilloUser
    {
        public int? id { get; set; }
        public string name { get; set; }
        public int? assignDeviceCode { get; set; }
        public int? type { get; set; }
    }
}
