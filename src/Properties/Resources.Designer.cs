namespace Server.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Server.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string DNAKE_AUTH { get { return ResourceManager.GetString("DNAKE_AUTH"); } }
        internal static string BUILTIN_ACCOUNT { get { return ResourceManager.GetString("BUILTIN_ACCOUNT"); } }
        internal static string ICareAutoP { get { return ResourceManager.GetString("ICareAutoP"); } }
        internal static string AudioHandsetAutoP { get { return ResourceManager.GetString("AudioHandsetAutoP"); } }
        internal static string ConciergeConfig { get { return ResourceManager.GetString("ConciergeConfig"); } }
    }
}
