using System;

namespace BribeRa.Mobile.Helpers.Models
{
    /// <summary>
    /// One entry of a navigation menu: the page type it opens, with its icon and title.
    /// </summary>
    public class NavigationItem
    {
        public string Icon { get; set; }

        public string Title { get; set; }

        public Type TargetType { get; set; }
    }
}
