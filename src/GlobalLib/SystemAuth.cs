namespace GlobalLib
{
    /// <summary>
    /// Result of a sign-in: Response "ok" or "error", the session token, the socket credential
    /// and the client id.
    /// </summary>
    public class SystemAuth
    {
        public string Response { get; set; }
        public string Token { get; set; }
        public string SocketAuth { get; set; }
        public string ClientId { get; set; }
    }
}
