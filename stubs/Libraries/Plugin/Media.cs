// Stand-in for Plugin.Media: the camera "takes" the photo file a run or test named beforehand (CrossMedia.FotoTirada);
// none named means the user cancelled (null).
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static string FotoTirada { get; set; }

        public static IMedia Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation : IMedia
    {
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var caminho = CrossMedia.FotoTirada;
            return Task.FromResult(string.IsNullOrEmpty(caminho) ? null : new MediaFile(caminho));
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }

    public class StoreCameraMediaOptions
    {
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
