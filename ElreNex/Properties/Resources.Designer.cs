namespace ElreNex.Properties
{
    using System.Diagnostics;

    [DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    internal class Resources
    {
        private static System.Globalization.CultureInfo resourceCulture;
        private static System.Resources.ResourceManager resourceMan;

        internal Resources()
        {
        }

        internal static string CannotBeBlank =>
            ResourceManager.GetString("CannotBeBlank", resourceCulture);

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get => 
                resourceCulture;
            set => 
                resourceCulture = value;
        }

        internal static string FolderNotFound =>
            ResourceManager.GetString("FolderNotFound", resourceCulture);

        internal static string NotADirectory =>
            ResourceManager.GetString("NotADirectory", resourceCulture);

        internal static string OperaClientNotInstalled =>
            ResourceManager.GetString("OperaClientNotInstalled", resourceCulture);

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(resourceMan, null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("ElreNex.Properties.Resources", typeof(ElreNex.Properties.Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
    }
}
