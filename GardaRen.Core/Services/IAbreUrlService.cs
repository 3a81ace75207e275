/*
 * Opens a URL on the platform side.
 */
namespace GardaRen.Core.Services
{
    public interface IAbreUrlService
    {
        void AbreUrl(string url);
    }
}
