namespace GlobalLib
{
    /// <summary>
    /// Outside voting systems served by EndpointHelper.
    /// </summary>
    public enum SystemsNames
    {
        eSesja,
        Wza24,
        Rada24,
        Councillo,
        BCF
    }
}
