using System;
using System.Globalization;
using System.Resources;
using Tallerel.Localization;

namespace QuabeLio.Booking
{
   public static class Labels
    {
        private static Localizable CreateForKey(string resourceKey)
        {
            return Localizable.Create<LabelResources>(resourceKey);
        }

        public static Localizable Version = CreateForKey("Version");
        public static Localizable HelpDeskText = CreateForKey("HelpDeskText");
        public static Localizable ProcessingHeader = CreateForKey("ProcessingHeader");
        public static Localizable AboutHeader = CreateForKey("AboutHeader");
        public static Localizable UserName = CreateForKey("UserName");
        public static Localizable PassWord = CreateForKey("PassWord");
        public static Localizable Domain = CreateForKey("Domain");
        public static Localizable TalleRelSecurity = CreateForKey("TalleRelSecurity");
        public static Localizable ServerLoginRequired = CreateForKey("ServerLoginRequired");
        public static Localizable Analyzed = CreateForKey("Analyzed");
        public static Localizable RoomsAndResources = CreateForKey("RoomsAndResources");
        public static Localizable NotConnected = CreateForKey("NotConnected");
        public static Localizable Synchronization = CreateForKey("Synchronization");
   }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class LabelResources 
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal LabelResources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("QuabeLio.Booking.Localization.LabelResources", typeof(LabelResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string AboutHeader {
            get {
                return ResourceManager.GetString("AboutHeader", resourceCulture);
            }
        }

        internal static string Analyzed {
            get {
                return ResourceManager.GetString("Analyzed", resourceCulture);
            }
        }

        internal static string Domain {
            get {
                return ResourceManager.GetString("Domain", resourceCulture);
            }
        }

        internal static string HelpDeskText {
            get {
                return ResourceManager.GetString("HelpDeskText", resourceCulture);
            }
        }

        internal static string NotConnected {
            get {
                return ResourceManager.GetString("NotConnected", resourceCulture);
            }
        }

        internal static string PassWord {
            get {
                return ResourceManager.GetString("PassWord", resourceCulture);
            }
        }

        internal static string ProcessingHeader {
            get {
                return ResourceManager.GetString("ProcessingHeader", resourceCulture);
            }
        }

        internal static string TalleRelSecurity {
            get {
                return ResourceManager.GetString("TalleRelSecurity", resourceCulture);
            }
        }

        internal static string RoomsAndResources {
            get {
                return ResourceManager.GetString("RoomsAndResources", resourceCulture);
            }
        }

        internal static string ServerLoginRequired {
            get {
                return ResourceManager.GetString("ServerLoginRequired", resourceCulture);
            }
        }

        internal static string Synchronization {
            get {
                return ResourceManager.GetString("Synchronization", resourceCulture);
            }
        }

        internal static string UserName {
            get {
                return ResourceManager.GetString("UserName", resourceCulture);
            }
        }

        internal static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
    }
}
