namespace GlobalLib
{
    /// <summary>
    /// The system chosen by the caller.
    /// </summary>
    public class JALVIRELSystems
    {
        public SystemsNames SystemName { get; set; }
    }
}
