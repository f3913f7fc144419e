using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Widget;
using Circuit.Droid;
using Xunit;

namespace Circuit.Tests
{
    [Collection("Host")]
    public class AndroidScreenTests
    {
        [Fact]
        public void HomeListsItsFourItemsBelowADisabledHeader()
        {
            var home = Host.Launch(typeof(HomeActivity));
            var list = home.FindViewById<ListView>(Resource.Id.listView);

            var titles = Enumerable.Range(1, 4).Select(i => list.Adapter.GetView(i, null, list).FindViewById<TextView>(Resource.Id.label).Text);
            Assert.Equal(new[] { "Open Circuit", "Restore Examples", "User Manual", "Support" }, titles);
            Assert.Throws<InvalidOperationException>(() => Host.Item(Resource.Id.listView, 0));

            // Each row runs its own action, though the header row shifts the positions.
            Host.Item(Resource.Id.listView, 3);
            Assert.Equal(Intent.ActionView, Host.Sent.Last().Action);
            Assert.Contains("manual", Host.Sent.Last().Data.ToString());
            Host.Item(Resource.Id.listView, 4);
            Assert.Contains("support", Host.Sent.Last().Data.ToString());
        }
    }
}
