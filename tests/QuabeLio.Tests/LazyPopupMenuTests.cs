/*
 * Tests LazyPopupMenu by wrapping a RecordingPopupMenu, which records what is added to it in order
 * and raises Loading whenever Open is called. In the first test a builder callback fills the menu
 * each time it opens. In the second, items added to the lazy menu before the first open are
 * replayed onto the real menu along with the state set on them.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace QuabeLio.Tests
{
    public class LazyPopupMenuTests
    {
        [Fact]
        public void ItemsAddedByTheBuilderAppearWhenTheMenuOpens()
        {
            var realMenu = new RecordingPopupMenu();
            var builds = 0;
            // The builder counts its runs and clears the menu first, so every open rebuilds the
            // same two entries instead of adding to them.
            var menu = new LazyPopupMenu(realMenu, m =>
            {
                builds++;
                m.Clear();
                var rooms = m.AddSubMenu("Rooms");
                rooms.AddMenuItem("room-1", "Room 1");
                m.AddMenuItem("other-1", "Projector");
            });

            // Nothing is added before the first open. RecordingPopupMenu starts hidden and
            // disabled, so the wrapper itself must have made the real menu visible and enabled.
            Assert.Empty(realMenu.Items);
            Assert.True(realMenu.Visible && realMenu.Enabled);

            realMenu.Open();
            Assert.Equal(new[] { "Rooms", "other-1" }, realMenu.Items);
            // The submenu stays empty until it is opened itself, so submenus are filled lazily
            // too.
            realMenu.SubMenus[0].Open();
            Assert.Equal(new[] { "room-1" }, realMenu.SubMenus[0].Items);

            realMenu.Open();
            // The builder runs on every open, so two opens give two builds, and the earlier Clear
            // keeps the list at the same two entries.
            Assert.Equal(2, builds);
            Assert.Equal(new[] { "Rooms", "other-1" }, realMenu.Items);
            menu.Dispose();
        }

        [Fact]
        public void ItemsAddedBeforeTheFirstOpenAppearWithTheirStoredState()
        {
            var realMenu = new RecordingPopupMenu();
            // With no builder, the items added below are kept by the lazy menu until the real menu
            // first opens.
            var menu = new LazyPopupMenu(realMenu, null);
            var rooms = menu.AddSubMenu("Rooms");
            // The state set here, before any real submenu exists, must be applied when the submenu
            // is created: it ends up hidden and disabled.
            rooms.Visible = false;
            rooms.Enabled = false;
            menu.AddMenuItem("other-1", "Projector");

            realMenu.Open();
            Assert.Equal(new[] { "Rooms", "other-1" }, realMenu.Items);
            Assert.False(realMenu.SubMenus[0].Visible || realMenu.SubMenus[0].Enabled);
        }

        private class RecordingItem : IOutlookPopupMenuItem
        {
            public event EventHandler Click;
            public string Id { get; set; }
            public bool Enabled { get; set; }

            public void Dispose()
            {
            }
        }

        private class RecordingPopupMenu : IOutlookPopupMenu
        {
            /// <summary>
            /// Items holds a submenu's caption but a menu item's id, so the expected lists mix the
            /// two.
            /// </summary>
            public readonly List<string> Items = new List<string>();
            public readonly List<RecordingPopupMenu> SubMenus = new List<RecordingPopupMenu>();
            public event EventHandler Loading;
            public string Name { get; set; }
            public string Label { get; set; }
            public bool Visible { get; set; }
            public bool Enabled { get; set; }

            public void Open()
            {
                // Open raises Loading, which is the event LazyPopupMenu reacts to.
                Loading?.Invoke(this, EventArgs.Empty);
            }

            public IOutlookPopupMenu AddSubMenu(string caption)
            {
                var menu = new RecordingPopupMenu();
                Items.Add(caption);
                SubMenus.Add(menu);
                return menu;
            }

            public IOutlookPopupMenuItem AddMenuItem(string id, string caption)
            {
                Items.Add(id);
                // The caption is dropped, and the item returned keeps only the id.
                return new RecordingItem { Id = id };
            }

            public void Clear()
            {
                Items.Clear();
                SubMenus.Clear();
            }

            public void Dispose()
            {
            }
        }
    }
}
