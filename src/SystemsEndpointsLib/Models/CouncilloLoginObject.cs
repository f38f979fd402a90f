namespace SystemsEndpointsLib.Models
{
    /// <summary>
    /// Obiekt Request 
    /// Login user request
    /// </summary>
    internal class CouncilloLoginObject
    {
        public string login { get; set; }
        public string token { get; set; }
    }
}
