/*
 * Event data for drawer events: the drawer's view, its slide offset and a new state value.
 */
using System;
using Android.Support.V4.Widget;
using Android.Views;

namespace Circuit.Droid
{
    public class ActionBarDrawerEventArgs : EventArgs
    {
        public View DrawerView { get; set; }
        public float SlideOffset { get; set; }
        public int NewState { get; set; }
    }
}
