using System.Globalization;
using System.Resources;
using Tallerel.Localization;

namespace QuabeLio.Booking
{
   public static class Menus
    {
        private static Localizable CreateForKey(string resourceKey)
        {
            return Localizable.Create<MenuResources>(resourceKey);
        }
        public static Localizable Logout = CreateForKey("Logout");
        public static Localizable Login = CreateForKey("Login");
        public static Localizable CreateAccount = CreateForKey("CreateAccount");
        public static Localizable Settings = CreateForKey("Settings");
        public static Localizable Synchronize = CreateForKey("Synchronize");
        public static Localizable OpenTallerelBooking = CreateForKey("OpenTallerelBooking");
        public static Localizable AboutTallerelBooking = CreateForKey("AboutTallerelBooking");
   }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class MenuResources 
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal MenuResources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("QuabeLio.Booking.Localization.MenuResources", typeof(MenuResources).Assembly);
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

        internal static string AboutTallerelBooking {
            get {
                return ResourceManager.GetString("AboutTallerelBooking", resourceCulture);
            }
        }

        internal static string CreateAccount {
            get {
                return ResourceManager.GetString("CreateAccount", resourceCulture);
            }
        }

        internal static string Login {
            get {
                return ResourceManager.GetString("Login", resourceCulture);
            }
        }

        internal static string Logout {
            get {
                return ResourceManager.GetString("Logout", resourceCulture);
            }
        }

        internal static string OpenTallerelBooking {
            get {
                return ResourceManager.GetString("OpenTallerelBooking", resourceCulture);
            }
        }

        internal static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }

        internal static string Synchronize {
            get {
                return ResourceManager.GetString("Synchronize", resourceCulture);
            }
        }
    }
}
