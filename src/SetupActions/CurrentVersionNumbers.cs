namespace SetupActions
{
    /// <summary>
    /// The fields are static readonly rather than const, so other assemblies read the current
    /// values at run time instead of compiling them in.
    /// </summary>
    public static class CurrentVersionNumbers
    {
        // Bump this number when the db schema is changed and/or a db migration step is added in the new version.
        public static readonly int ServerRegistry = 6;

        // Bump this number from the previous but less than or equal to the server registry number when
        // a new release requires all clients to upgrade together with the server.   
        public static readonly int ClientRegistry = 4;
    }
}
