using System.Globalization;
using System.Resources;
using Tallerel.Localization;

namespace QuabeLio.Booking
{
  public  static class Buttons
    {
        private static Localizable CreateForKey(string resourceKey)
        {
            return Localizable.Create<ButtonResources>(resourceKey);
        }

        public static Localizable AddBookings = CreateForKey("AddBookings");
        public static Localizable EditBookings = CreateForKey("EditBookings");
        public static Localizable BookRoom = CreateForKey("BookRoom");
        public static Localizable BookOther = CreateForKey("BookOther");
        public static Localizable ImportantMessage = CreateForKey("ImportantMessage");
        public static Localizable Ok = CreateForKey("OK");
        public static Localizable Cancel = CreateForKey("Cancel");
        public static Localizable CheckForUpdate = CreateForKey("CheckForUpdate");
        public static Localizable SendLogFiles = CreateForKey("SendLogFiles");
        public static Localizable ConnectToTallerelBooking = CreateForKey("ConnectToTallerelBooking");
        public static Localizable ConnectingToTallerelBooking = CreateForKey("ConnectingToTallerelBooking");
   }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class ButtonResources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ButtonResources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("QuabeLio.Booking.Localization.ButtonResources", typeof(ButtonResources).Assembly);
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

        internal static string AddBookings {
            get {
                return ResourceManager.GetString("AddBookings", resourceCulture);
            }
        }

        internal static string BookOther {
            get {
                return ResourceManager.GetString("BookOther", resourceCulture);
            }
        }

        internal static string BookRoom {
            get {
                return ResourceManager.GetString("BookRoom", resourceCulture);
            }
        }

        internal static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }

        internal static string CheckForUpdate {
            get {
                return ResourceManager.GetString("CheckForUpdate", resourceCulture);
            }
        }

        internal static string ConnectingToTallerelBooking {
            get {
                return ResourceManager.GetString("ConnectingToTallerelBooking", resourceCulture);
            }
        }

        internal static string ConnectToTallerelBooking {
            get {
                return ResourceManager.GetString("ConnectToTallerelBooking", resourceCulture);
            }
        }

        internal static string EditBookings {
            get {
                return ResourceManager.GetString("EditBookings", resourceCulture);
            }
        }

        internal static string ImportantMessage {
            get {
                return ResourceManager.GetString("ImportantMessage", resourceCulture);
            }
        }

        internal static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }

        internal static string SendLogFiles {
            get {
                return ResourceManager.GetString("SendLogFiles", resourceCulture);
            }
        }
    }
}
