/*
 * Base for activities whose subclass supplies the layout resource. OnCreate inflates that layout
 * and, when it contains a view with the toolbar id, installs it as the support action bar with the
 * home/up button shown. Selecting that button closes the activity.
 */
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;

namespace Circuit.Droid
{
    public abstract class BaseActivity : ActionBarActivity
    {
        protected abstract int LayoutResource { get; }

        public Toolbar Toolbar { get; set; }

        override protected void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(LayoutResource);

            Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            // A layout without a toolbar skips the action bar setup, and Toolbar stays null.
            if (Toolbar != null)
            {
                SetSupportActionBar(Toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
            }
        }

        /// <summary>
        /// This setter is write-only and needs the Toolbar found in OnCreate.
        /// </summary>
        protected int ActionBarIcon
        {
            set { Toolbar.SetNavigationIcon(value); }
        }

        public override bool OnOptionsItemSelected (IMenuItem item)
        {
            // The up button just finishes this activity instead of starting a parent activity.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish ();
                return true;
            }

            return base.OnOptionsItemSelected (item);
        }
    }
}
