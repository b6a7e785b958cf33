/*
 * Fills two Outlook popup menus with bookable resources, one for the "Rooms" type and one for
 * "Other". Each menu nests resources by location group, location, category and then resource. Both
 * render methods work the same way: clear the menu, gather distinct groups and locations, add
 * submenus where there is more than one choice, fill each location, and show the menu only if a
 * resource of its type exists. Each item carries its ids in its menu id, and BookResource_Click
 * decodes them to raise ResourceSelected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Tallerel;
using Tallerel.Interchange;

namespace QuabeLio.Booking
{
    public class QuickBookingRenderer : IQuickBookingRenderer
    {
        public event EventHandler<QuickBookingEventArgs> ResourceSelected;
        public void RenderRooms(IList<ResourceDescription> resources, IOutlookPopupMenu menuBookRooms)
        {
            // Clearing first lets the method be called again to replace the earlier items instead
            // of adding duplicates.
            menuBookRooms.Clear();
            var stopwatch = Stopwatch.StartNew();

            // Groups and locations come from both types, so a location holding only Other
            // resources is still visited here; it then gets no submenu, and
            // AddResourcesToLocationMenu finds no Rooms for it, so nothing is added.
            List<string> groups = resources.Where(x => x.ResourceType == "Rooms" || x.ResourceType == "Other").Select(x => x.LocationGroup).Distinct().ToList();
            List<LocationInfo> locations = resources.Where(x => x.ResourceType == "Rooms" || x.ResourceType == "Other")
                                                           .Select(s => new LocationInfo { Id = s.LocationId, Name = s.Location, Group = s.LocationGroup })
                                                           .DistinctBy(x => x.Id).ToList();
            // The first timing covers the filtering that ToList forces to run; the second covers
            // building the menus.
            stopwatch.Stop();
            Log.Info(OutlookServiceLogEvents.QuickBookingRenderedFetchedResourceDescriptions, "Fetched resource descriptions.", new { Milliseconds = stopwatch.ElapsedMilliseconds });
            stopwatch.Reset();
            stopwatch.Start();

            foreach (var group in groups)
            {
                var currentGroup = group;
                // A group submenu appears only when there is more than one distinct group, the
                // group name is not empty, and the group holds at least one room; otherwise its
                // locations go straight into the top menu. Example: with groups "North" and "",
                // North's rooms go under a North submenu and the rest go directly under
                // menuBookRooms.
                var addToMenu = groups.Count > 1 && !string.IsNullOrEmpty(currentGroup) && resources.Count(r => r.ResourceType == "Rooms" && r.LocationGroup == currentGroup) > 0 ? menuBookRooms.AddSubMenu(currentGroup) : menuBookRooms;
                foreach (var location in locations.Where(x => x.Group == currentGroup))
                {
                    // locations.Count spans all groups, so a location that is alone in its group
                    // still gets its own submenu when it has rooms and other locations exist.
                    var addLocationToMenu = locations.Count > 1 && resources.Count(r => r.ResourceType == "Rooms" && r.LocationId == location.Id) > 0 ? addToMenu.AddSubMenu(location.Name) : addToMenu;
                    AddResourcesToLocationMenu(resources.Where(r => r.ResourceType == "Rooms").ToList(), location.Id, addLocationToMenu);
                }
            }
            var enabled = resources.Any(r => r.ResourceType == "Rooms");
            // Set after the loop, so with no groups at all the menu is hidden and disabled too.
            menuBookRooms.Enabled = enabled;
            menuBookRooms.Visible = enabled;
            stopwatch.Stop();
            Log.Info(OutlookServiceLogEvents.QuickBookingRenderedPopulatedControls, "Populated controls.", new { Milliseconds = stopwatch.ElapsedMilliseconds });
        }

        public void RenderOther(IList<ResourceDescription> resources, IOutlookPopupMenu menuBookOther)
        {
            menuBookOther.Clear();
            var stopwatch = Stopwatch.StartNew();
            var groups = resources.Where(x => x.ResourceType == "Rooms" || x.ResourceType == "Other").Select(x => x.LocationGroup).Distinct().ToList();
            var locations = resources.Where(x=>x.ResourceType == "Rooms" || x.ResourceType == "Other").Select(s => new LocationInfo { Id = s.LocationId, Name = s.Location, Group = s.LocationGroup })
                                                           .DistinctBy(x => x.Id).ToList();
            stopwatch.Stop();
            Log.Info(OutlookServiceLogEvents.QuickBookingRenderedFetchedResourceDescriptions, "Fetched resource descriptions.", new { Milliseconds = stopwatch.ElapsedMilliseconds });
            stopwatch.Reset();
            stopwatch.Start();
            foreach (var group in groups)
            {
                var currentGroup = group;
                // Same rules as for rooms, but counting Other resources.
                var addToMenu = groups.Count > 1 && !string.IsNullOrEmpty(currentGroup) && resources.Count(r => r.ResourceType == "Other" && r.LocationGroup == currentGroup) > 0 ? menuBookOther.AddSubMenu(currentGroup) : menuBookOther;
                foreach (var location in locations.Where(x => x.Group == currentGroup))
                {
                    var addLocationToMenu = locations.Count > 1 && resources.Count(r => r.ResourceType == "Other" && r.LocationId == location.Id) > 0 ? addToMenu.AddSubMenu(location.Name) : addToMenu;
                    AddResourcesToLocationMenu(resources.Where(r => r.ResourceType == "Other").ToList(), location.Id, addLocationToMenu);
                }
            }
            var enabled = resources.Any(r => r.ResourceType == "Other");
            menuBookOther.Enabled = enabled;
            menuBookOther.Visible = enabled;
            stopwatch.Stop();
            Log.Info(OutlookServiceLogEvents.QuickBookingRenderedPopulatedControls, "Populated controls.", new { Milliseconds = stopwatch.ElapsedMilliseconds });
        }
        private void AddResourcesToLocationMenu(IList<ResourceDescription> resources, Int32 locationId, IOutlookPopupMenu menuLocation)
        {
            // Each distinct category at the location gets its own submenu, which holds that
            // category's resources.
            foreach (var categoryName in resources.Where(p => p.LocationId == locationId).Select(s => s.Category).Distinct().ToList())
            {
                var menuResourceCategory = menuLocation.AddSubMenu(categoryName);
                foreach (var resource in resources.Where(p => p.LocationId == locationId && p.Category == categoryName))
                {
                    // Example: Name "Board" with Capacity 12 shows "Board (12)"; with Capacity 0
                    // it shows just "Board".
                    var resourceName = string.Format("{0} ({1})", resource.Name, resource.Capacity);
                    if (resource.Capacity == 0)
                    {
                        resourceName = resource.Name;
                    }
                    // The menu id encodes both ids, for example "Resource_42_Location_7".
                    var menuResource = menuResourceCategory.AddMenuItem("Resource_" + resource.Id + "_Location_" + resource.LocationId, resourceName);
                    // Unavailable resources stay listed but cannot be clicked.
                    menuResource.Enabled = resource.Available;
                    menuResource.Click += BookResource_Click;
                }
            }
        }

        private void BookResource_Click(object sender, EventArgs e)
        {
            // With no subscribers, the click is ignored.
            if (ResourceSelected == null)
            {
                return;
            }
            var menuResource = (IOutlookPopupMenuItem)sender;
            // Splitting on '_' puts the resource id at index 1 and the location id at index 3;
            // "Resource_42_Location_7" gives "42" and "7".
            var idParts = menuResource.Id.Split('_');
            var resourceId = idParts[1];
            var locationId = idParts[3];

            ResourceSelected(this, new QuickBookingEventArgs(resourceId, locationId));
        }

        /// <summary>
        /// Holds a location's id, display name and group while the menus are built.
        /// </summary>
        private class LocationInfo
        {
            public Int32 Id { get; set; }
            public String Name { get; set; }
            public String Group { get; set; }
        }
    }
}
