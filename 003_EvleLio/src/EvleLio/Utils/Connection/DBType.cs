namespace EvleLio.Utils.Connection
{
    /// <summary>
    /// Attempt numbers that the services pass as the repository's recIteration argument.
    /// </summary>
    public static class DBType
    {
        public const int Default = 1;
    }
}
