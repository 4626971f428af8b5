namespace LYNX9.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LYNX9.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// The default profile for the pad (Resources\Default.pr0).
        /// </summary>
        internal static string Default
        {
            get
            {
                return ResourceManager.GetString("Default");
            }
        }

        /// <summary>
        /// The LYNX9 seed (Resources\Seed.xml).
        /// </summary>
        internal static string Seed
        {
            get
            {
                return ResourceManager.GetString("Seed");
            }
        }
    }
}
