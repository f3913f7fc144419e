/*
 * Declares the handler signature for action-bar drawer change events, taking a sender and
 * ActionBarDrawerEventArgs.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Preferences;

namespace Circuit.Droid
{
	public delegate void ActionBarDrawerChangedEventHandler(object s, ActionBarDrawerEventArgs e);
}
