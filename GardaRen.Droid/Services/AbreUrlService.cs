/*
 * Opens a URL by handing an ActionView intent to whichever app on the device handles it.
 */
using Android.App;
using Android.Content;
using GardaRen.Core.Services;

namespace GardaRen.Droid.Services
{
    public class AbreUrlService : IAbreUrlService
    {
        public void AbreUrl(string url)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
            // NewTask is needed because the intent is started from the application context, not
            // from an activity.
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }
    }
}
