// Stands in for the outside services the app calls: POS terminal cloud, S3 object store, SMTP, update file.
using Microsoft.AspNetCore.Builder;

namespace GardaRen.Stubs.Server
{
    public static class Servicos
    {
        public static void Mapear(WebApplication app, Banco banco, string pasta, int portaSmtp)
        {
        }
    }
}
