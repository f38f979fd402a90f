namespace GlobalLib
{
    /// <summary>
    /// Sign-in to a voting system and forwarding of pilot votes to it.
    /// </summary>
    public interface IEndpointHelper
    {
        void sendDataToSystem(JALVIRELSystems systems, int pilotId, string vote, string gid);
        Task<SystemAuth> systemAuthorization(JALVIRELSystems systems, string clientId, string token);
    }
}
