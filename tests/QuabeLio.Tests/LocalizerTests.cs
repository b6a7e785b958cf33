/*
 * Checks that Localizer returns English text for a culture with no resources of its own, and that
 * every image in Images loads from the embedded resources.
 */
using System;
using System.Globalization;
using QuabeLio.Booking;
using QuabeLio.Localization;
using Xunit;

namespace QuabeLio.Tests
{
    public class LocalizerTests
    {
        [Fact]
        public void KeysResolveToEnglishTextEvenForACultureWithoutResources()
        {
            // Localizer takes its culture and provider from the first OutlookContext; fr-FR has no
            // resources, so every key must come back in English.
            using (new OutlookContext(new FrameworkTests.TestAddIn()))
            {
                Assert.Equal("Please wait", Localizer.Localize(Messages.PleaseWait));
                // The argument is put into the sentence where the key's text takes it.
                Assert.Equal("The invited resource Room 1 is unavailable at this time.",
                    Localizer.Localize(Messages.InvitedResourceIsUnavailableAtTimeSlot, "Room 1"));
                Assert.Equal("OK", Localizer.Localize(Buttons.Ok));
                Assert.Equal("Log In", Localizer.Localize(Menus.Login));
                Assert.Equal("User name", Localizer.Localize(Labels.UserName));
            }
        }

        [Fact]
        public void ImagesLoadFromTheEmbeddedResources()
        {
            // GetFields() returns the public instance and static fields, and GetValue(null) only
            // works on static ones, so every public field of Images must be static and not null.
            foreach (var field in typeof(Images).GetFields())
            {
                Assert.NotNull(field.GetValue(null));
            }
            // Both icons are expected to be 16 pixels wide.
            Assert.Equal(16, Images.AddBookings.Width);
            Assert.Equal(16, Images.TallerelIcon.Width);
        }
    }
}
