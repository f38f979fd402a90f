namespace SystemsEndpointsLib.Models
{
    /// <summary>
    /// Obiekt do wyslania glosu
    /// Vote request
    /// </summary>
    internal class CouncilloVote
    {
        public int? uid { get; set; }
        public int? id { get; set; }
        public int? gid { get; set; }
    }
}
