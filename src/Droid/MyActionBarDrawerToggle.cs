/*
 * Passes the drawer callbacks of the base toggle on as .NET events. Each override lets the base
 * class react first and then raises the matching event.
 */
using Android.App;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;

namespace Circuit.Droid
{
	/// <summary>
	/// The drawer toggle of the circuits screen, raising an event as the drawer opens, closes,
	/// slides or changes state.
	/// </summary>
	public class MyActionBarDrawerToggle : ActionBarDrawerToggle
	{
		public event ActionBarDrawerChangedEventHandler DrawerOpened;
		public event ActionBarDrawerChangedEventHandler DrawerClosed;
		public event ActionBarDrawerChangedEventHandler DrawerSlide;
		public event ActionBarDrawerChangedEventHandler DrawerStateChanged;

		public MyActionBarDrawerToggle (Activity host, DrawerLayout drawerLayout, Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
			: base (host, drawerLayout, toolbar, openDrawerContentDescRes, closeDrawerContentDescRes)
		{
		}

		public override void OnDrawerOpened (View drawerView)
		{
			// The base class updates the toggle before listeners run, so handlers see the toggle's
			// new state.
			base.OnDrawerOpened (drawerView);
			Raise (DrawerOpened, new ActionBarDrawerEventArgs { DrawerView = drawerView });
		}

		public override void OnDrawerClosed (View drawerView)
		{
			base.OnDrawerClosed (drawerView);
			Raise (DrawerClosed, new ActionBarDrawerEventArgs { DrawerView = drawerView });
		}

		public override void OnDrawerSlide (View drawerView, float slideOffset)
		{
			base.OnDrawerSlide (drawerView, slideOffset);
			Raise (DrawerSlide, new ActionBarDrawerEventArgs { DrawerView = drawerView, SlideOffset = slideOffset });
		}

		public override void OnDrawerStateChanged (int newState)
		{
			base.OnDrawerStateChanged (newState);
			// State changes carry only the new state and no drawer view; the other events carry no
			// state.
			Raise (DrawerStateChanged, new ActionBarDrawerEventArgs { NewState = newState });
		}

		void Raise (ActionBarDrawerChangedEventHandler handler, ActionBarDrawerEventArgs e)
		{
			// The handler arrives as a parameter, so the null check and the call use the same
			// delegate; with no subscribers, nothing is raised.
			if (handler != null) {
				handler (this, e);
			}
		}
	}
}
