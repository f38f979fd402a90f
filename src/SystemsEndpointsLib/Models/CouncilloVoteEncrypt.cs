namespace SystemsEndpointsLib.Models
{
    /// <summary>
    /// Obiekt zawierajacy zaszyfrowany obiekt do wyslania glosu
    /// Encrypted vote request
    /// </summary>
    internal class CouncilloVoteEncrypt
    {
        public string encryptedData { get; set; }
    }
}
