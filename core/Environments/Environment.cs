namespace Elvavex.Environments
{
    /// <summary>
    /// The current host environment; the same object as Elvavex.Environment.Current.
    /// </summary>
    public static class Environment
    {
        public static IEnvironment Current => Elvavex.Environment.Current;
    }
}
