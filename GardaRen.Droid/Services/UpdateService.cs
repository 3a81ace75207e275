/*
 * Downloads an APK and hands it to the Android package installer.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using GardaRen.Core.Helpers;
using GardaRen.Core.Services;

namespace GardaRen.Droid.Services
{
    public class UpdateService : IUpdateService
    {
        public async Task<bool> AtualizaAplicacao(string url, IDialogService dialogService, bool isSettings = false)
        {
            try
            {
                // The file is saved in the data folder under the last segment of the URL path. The
                // query string is not part of AbsolutePath.
                string caminho = Path.Combine(Path.GetDirectoryName(Global.CaminhoBase), Path.GetFileName(new Uri(url).AbsolutePath));
                using (var cliente = new HttpClient())
                {
                    File.WriteAllBytes(caminho, await cliente.GetByteArrayAsync(url));
                }
                var intent = new Intent(Intent.ActionView).SetDataAndType(Android.Net.Uri.FromFile(new Java.IO.File(caminho)), "application/vnd.android.package-archive");
                intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission);
                Application.Context.StartActivity(intent);
                // True means only that the installer was started. Any failure while downloading or
                // starting it returns false.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
