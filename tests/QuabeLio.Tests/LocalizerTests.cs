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
            using (new OutlookContext(new TestAddIn(CultureInfo.GetCultureInfo("fr-FR"))))
            {
                Assert.Equal("Please wait", Localizer.Localize(Messages.PleaseWait));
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
            foreach (var field in typeof(Images).GetFields())
            {
                Assert.NotNull(field.GetValue(null));
            }
            Assert.Equal(16, Images.AddBookings.Width);
            Assert.Equal(16, Images.TallerelIcon.Width);
        }

        private class TestAddIn : IOutlookAddIn
        {
            public TestAddIn(CultureInfo culture)
            {
                CurrentCulture = culture;
            }

            public OutlookProfile CurrentProfile
            {
                get { return new OutlookProfile("Test User", "/o=Test/cn=test", "", "test@example.com", false, false); }
            }

            public OutlookUIFactory UIFactory { get { return null; } }
            public CultureInfo CurrentCulture { get; private set; }
            public Version OutlookProductVersion { get { return new Version(16, 0); } }
            public ExchangeConnectionMode ExchangeConnectionMode { get { return ExchangeConnectionMode.NoExchange; } }

            public bool ShouldBeActivated(IOutlookContext context)
            {
                return true;
            }

            public T Resolve<T>()
            {
                return default(T);
            }

            public IParticipantResolver CreateParticipantResolver()
            {
                return null;
            }
        }
    }
}
