/*
 * Opens the Android share sheet for a MobileLabFile. It turns the file's path into a content URI
 * through the app's FileProvider, attaches it to an ActionSend intent, picks a MIME type from the
 * file extension, and starts a chooser from the application context.
 */
using Android.Content;
using Android.OS;
using AndroidX.Core.Content;
using Java.IO;


namespace PelvoTia.Droid
{
    public class Sharing : ISharing
    {
        public void ShareFile(MobileLabFile file, string title)
        {
            // The cast means only MobileLabFileNative instances can be shared; any other
            // MobileLabFile throws InvalidCastException.
            var f = (MobileLabFileNative)file;

            var intent = new Intent();
            intent.SetAction(Intent.ActionSend);
            
            // The authority must match the FileProvider declared for the app, otherwise
            // GetUriForFile throws.
            var uri = FileProvider.GetUriForFile(global::Android.App.Application.Context, "de.renroto.fileprovider", new File(f.Uri.Path));

            intent.PutExtra(Intent.ExtraStream, (IParcelable)uri);

            // Only .png and .csv get specific types, and the check is case-sensitive. Every other
            // file, including .PNG, is sent as text/plain.
            var type = "text/plain";

            if (f.Uri.LastPathSegment.EndsWith(".png"))
                type = "image/png";
            else if (f.Uri.LastPathSegment.EndsWith(".csv"))
                type = "text/csv";

            intent.SetType(type);
            // Without this grant, the receiving app could not read the content URI.
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);

            Intent shareIntent = Intent.CreateChooser(intent, title);
            // Android requires NewTask when starting an activity from a non-activity context such
            // as Application.Context.
            shareIntent.AddFlags(ActivityFlags.NewTask);
            global::Android.App.Application.Context.StartActivity(shareIntent);
        }
    }
}
