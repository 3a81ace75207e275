/*
 * Sends one HTTP request, with an optional UTF-8 JSON body, to a running back-office server, and
 * fails the test unless the response has a success status.
 */
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace GardaRen.Tests
{
    // O pessoal do escritório mexendo no servidor de retaguarda pela API de tabelas (POST/PATCH/DELETE /tabela?filtro).
    public static class Retaguarda
    {
        public static async Task Enviar(WebApplication servidor, string metodo, string caminho, string json = null)
        {
            using var http = new HttpClient();
            // The path is joined straight onto the first listening URL, so callers pass the
            // leading slash and any query themselves.
            var pedido = new HttpRequestMessage(new HttpMethod(metodo), servidor.Urls.First() + caminho);
            if (json != null)
            {
                pedido.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }
            Assert.True((await http.SendAsync(pedido)).IsSuccessStatusCode);
        }
    }
}
