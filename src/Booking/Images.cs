/*
 * Holds the add-in's bitmaps and its icon as static fields read once from the generated Resources
 * class, so other code shares one instance of each. Most entries come as an image paired with a
 * mask, as TallerelMenu passes PnbIcon together with PnbIconMask.
 */
using System.Drawing;
using QuabeLio.Booking.Properties;

namespace QuabeLio.Booking
{
    public static class Images
    {
        public static readonly Image AddBookingsImage = Resources.new_add_img;        
        public static readonly Image AddBookings = Resources.new_add;
        public static readonly Image AddBookingsImageMask = Resources.new_add_mask;
        public static readonly Image EditBookingsImage = Resources.edit_img;
        public static readonly Image EditBookings = Resources.edit;
        public static readonly Image EditBookingsImageMask = Resources.edit_mask;
        public static readonly Image AlertImage = Resources.status_invalid_img;
        public static readonly Image Alert = Resources.status_invalid;
        public static readonly Image AlertImageMask = Resources.status_invalid_mask;
        public static readonly Image TallerelLogo = Resources.pnb_logo;
        public static readonly Icon TallerelIcon = Resources.tallerel;
        public static readonly Image PnbIcon = Resources.pnb_ico;
        public static readonly Image PnbIconMask = Resources.pnb_ico_mask;
        public static readonly Image AddBookingsRibbonImage = Resources.pnb_ribbon_logo;
        /// <summary>
        /// Uses the same resource as AddBookingsRibbonImage, so both ribbon entries show one
        /// picture.
        /// </summary>
        public static readonly Image EditBookingsRibbonImage = Resources.pnb_ribbon_logo;
        public static readonly Image AlertRibbonImage = Resources.pnb_ribbon_attention;        
    }
}
