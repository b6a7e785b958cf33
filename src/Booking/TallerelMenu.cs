/*
 * Builds the add-in's Outlook menu through the context's UI factory and exposes each item so other
 * code can show, hide or wire it up.
 */
using QuabeLio.Contexts;
using QuabeLio.Localization;

namespace QuabeLio.Booking
{
    public class TallerelMenu
    {
        private readonly OutlookMenu  menu;

        public TallerelMenu(IOutlookContext context)
        {
            const string menuKey = "TallerelMenu";
            const string menuShownText = "Tallerel";

            menu = context.UIFactory.CreateMenu(menuKey, menuShownText);
            ImportantMessageMenuItem = menu.AddMenuItem("Important message");
            // Every item except ConnectItem and AboutMenuItem starts hidden, so right after
            // construction the menu shows only the connecting notice and the about entry.
            ImportantMessageMenuItem.Visible = false;
            LoginMenuItem = menu.AddMenuItem(Localizer.Localize(Menus.Login) + "...");
            LoginMenuItem.Visible = false;
            CreateAccountMenuItem = menu.AddMenuItem(Localizer.Localize(Menus.CreateAccount) + "...");
            CreateAccountMenuItem.Visible = false;
            SettingsMenuItem = menu.AddMenuItem(Localizer.Localize(Menus.Settings) + "...");
            SettingsMenuItem.Visible = false;
            SynchronizeMenuItem = menu.AddMenuItem(Localizer.Localize(Menus.Synchronize));
            SynchronizeMenuItem.Visible = false;
            // This is the only item given an image, passed together with its mask from Images.
            WebMenuItem = menu.AddMenuItem(Localizer.Localize(Menus.OpenTallerelBooking), Images.PnbIcon, Images.PnbIconMask);            
            WebMenuItem.Visible = false;
            ConnectItem = menu.AddMenuItem("Connecting to Tallerel...");
            // Items are added in this sequence; the private setters let outside code change an
            // item's state, such as Visible, but not replace the item itself.
            AboutMenuItem = menu.AddMenuItem(Localizer.Localize(Menus.AboutTallerelBooking));
        }

        public OutlookMenuItem ImportantMessageMenuItem { get; private set; }
        public OutlookMenuItem LoginMenuItem { get; private set; }
        public OutlookMenuItem CreateAccountMenuItem { get; private set; }
        public OutlookMenuItem SettingsMenuItem { get; private set; }
        public OutlookMenuItem SynchronizeMenuItem { get; private set; }
        public OutlookMenuItem WebMenuItem { get; private set; }
        public OutlookMenuItem ConnectItem { get; private set; }
        public OutlookMenuItem AboutMenuItem { get; private set; }
    }
}
