// Stands in for the customer's back-office Web JSON API (/api/...: login, catalogue, fiscal emission).
using Microsoft.AspNetCore.Builder;

namespace GardaRen.Stubs.Server
{
    public static class Web
    {
        public static void Mapear(WebApplication app, Banco banco)
        {
        }
    }
}
