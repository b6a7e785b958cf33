namespace Tallerel.Localization
{
    /// <summary>
    /// Names a localized text: the resource class that holds it (ClassKey, the class's
    /// assembly-qualified name) and its key there. A localizer turns it into text.
    /// </summary>
    public class Localizable
    {
        private Localizable(string classKey, string resourceKey, bool uncapitalized)
        {
            ClassKey = classKey;
            ResourceKey = resourceKey;
            IsUncapitalized = uncapitalized;
        }

        internal string ClassKey { get; private set; }

        internal string ResourceKey { get; private set; }

        /// <summary>
        /// Whether the text's first letter is made lower case.
        /// </summary>
        internal bool IsUncapitalized { get; private set; }

        /// <summary>
        /// The text stored under resourceKey by the resource class TResource, e.g. a generated
        /// designer class with a static ResourceManager property.
        /// </summary>
        public static Localizable Create<TResource>(string resourceKey)
        {
            return new Localizable(typeof(TResource).AssemblyQualifiedName, resourceKey, false);
        }

        /// <summary>
        /// The same text with its first letter in lower case, for use inside a sentence.
        /// </summary>
        public Localizable Uncapitalized()
        {
            return new Localizable(ClassKey, ResourceKey, true);
        }
    }
}
