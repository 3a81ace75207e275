// Stand-in for Sender.ApiPos: client of the POS Controle card/PIX terminal's cloud API, over HTTP to ConfigPos.UrlBase.
// Routes (JSON, property names exactly as the C# classes below; token from /auth sent as "Authorization: Bearer <token>"):
//   POST   {UrlBase}auth                              {Usuario, Senha, Serial, ChaveAssinatura} -> 200 {Token} | 401
//   POST   {UrlBase}pedidos                           PosRequest -> 200 {msg:"OK", responseCode:"200"} (pending charge
//                                                     IDCobranca on terminal NumSerialPos) | 401 bad token | 4xx {msg, responseCode}
//   GET    {UrlBase}pedidos/{IDCobranca}/pagamento?serial={SerialPos}
//                                                     -> 200 Payment {Sales:[...]} (Sales empty while unpaid) | 401 | 404 unknown/cancelled
//   DELETE {UrlBase}pedidos/{IDCobranca}?serial={SerialPos}
//                                                     -> 200 {msg:"OK", responseCode:"200"} | 404 {msg, responseCode:"404"} | 401
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Sender.ApiPos.Model;
using Sender.ApiPos.Model.Returns;

namespace Sender.ApiPos
{
    public static class ConfigPos
    {
        public static string UrlBase { get; set; } = "https://pos.example/";
        public static string UsuarioPos { get; set; }
        public static string SenhaPos { get; set; }
        public static string ChaveAssinatura { get; set; }
        public static string SerialPos { get; set; }
        public static bool EmiteNfcePos { get; set; }
        public static string IDCobranca { get; set; }
        public static int SeqCobranca { get; set; }
        public static string TokenPos { get; set; }
        public static DateTime TokenGeneratedTime { get; set; }

        internal static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        internal static HttpRequestMessage Requisicao(HttpMethod metodo, string rota, object corpo = null)
        {
            var requisicao = new HttpRequestMessage(metodo, UrlBase.TrimEnd('/') + "/" + rota);
            if (!string.IsNullOrEmpty(TokenPos))
            {
                requisicao.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", TokenPos);
            }
            if (corpo != null)
            {
                requisicao.Content = new StringContent(JsonConvert.SerializeObject(corpo), Encoding.UTF8, "application/json");
            }
            return requisicao;
        }
    }

    public class AuthToken
    {
        private class TokenResponse
        {
            public string Token { get; set; }
        }

        // Asks the cloud for a token for the terminal in ConfigPos; true when one was issued.
        public async Task<bool> MakeRequest()
        {
            try
            {
                var credenciais = new
                {
                    Usuario = ConfigPos.UsuarioPos,
                    Senha = ConfigPos.SenhaPos,
                    Serial = ConfigPos.SerialPos,
                    ConfigPos.ChaveAssinatura
                };
                using (var resposta = await ConfigPos.Http.SendAsync(ConfigPos.Requisicao(HttpMethod.Post, "auth", credenciais)))
                {
                    if (!resposta.IsSuccessStatusCode)
                    {
                        return false;
                    }
                    var token = JsonConvert.DeserializeObject<TokenResponse>(await resposta.Content.ReadAsStringAsync());
                    if (string.IsNullOrEmpty(token?.Token))
                    {
                        return false;
                    }
                    ConfigPos.TokenPos = token.Token;
                    ConfigPos.TokenGeneratedTime = DateTime.Now;
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class CreateRequest
    {
        public class CreateRequestResponse
        {
            public string msg { get; set; }
            public string responseCode { get; set; }
        }

        // Sends the charge to the terminal; null when the token was refused or the cloud could not be reached.
        public Task<CreateRequestResponse> CriarPedido(PosRequest request)
        {
            return Enviar(ConfigPos.Requisicao(HttpMethod.Post, "pedidos", request));
        }

        // Removes a charge still pending on the terminal.
        public Task<CreateRequestResponse> DeletarPedido(string idCobranca)
        {
            return Enviar(ConfigPos.Requisicao(HttpMethod.Delete, $"pedidos/{Uri.EscapeDataString(idCobranca)}?serial={Uri.EscapeDataString(ConfigPos.SerialPos ?? "")}"));
        }

        // The payment made on the terminal for the charge (Sales empty while unpaid); null when unknown/cancelled or on failure.
        public async Task<Payment> ConsultarPagamento(string idCobranca)
        {
            try
            {
                var rota = $"pedidos/{Uri.EscapeDataString(idCobranca)}/pagamento?serial={Uri.EscapeDataString(ConfigPos.SerialPos ?? "")}";
                using (var resposta = await ConfigPos.Http.SendAsync(ConfigPos.Requisicao(HttpMethod.Get, rota)))
                {
                    if (!resposta.IsSuccessStatusCode)
                    {
                        return null;
                    }
                    var pagamento = JsonConvert.DeserializeObject<Payment>(await resposta.Content.ReadAsStringAsync());
                    if (pagamento != null && pagamento.Sales == null)
                    {
                        pagamento.Sales = new List<Sale>();
                    }
                    return pagamento;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static async Task<CreateRequestResponse> Enviar(HttpRequestMessage requisicao)
        {
            try
            {
                using (var resposta = await ConfigPos.Http.SendAsync(requisicao))
                {
                    if (resposta.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        return null;
                    }
                    var texto = await resposta.Content.ReadAsStringAsync();
                    CreateRequestResponse resultado = null;
                    try
                    {
                        resultado = JsonConvert.DeserializeObject<CreateRequestResponse>(texto);
                    }
                    catch (JsonException)
                    {
                    }
                    resultado = resultado ?? new CreateRequestResponse { msg = texto };
                    resultado.responseCode = resultado.responseCode ?? ((int)resposta.StatusCode).ToString();
                    return resultado;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

namespace Sender.ApiPos.Model
{
    public class PosRequest
    {
        public string NumSerialPos { get; set; }
        public int IDCobranca { get; set; }
        public int QtdParcelas { get; set; }
        public int TypeREQ { get; set; }
        public int IDPagamento { get; set; }
        public ExtrasRequest Extras { get; set; }
        public List<ItemRequest> Itens { get; set; }
    }

    public class ItemRequest
    {
        public string ProductID { get; set; }
        public string Quantidade { get; set; }
        public string Preco { get; set; }
    }

    public class ExtrasRequest
    {
        public string CPF { get; set; }
        public string Nome { get; set; }
    }
}

namespace Sender.ApiPos.Model.Returns
{
    public class Payment
    {
        public List<Sale> Sales { get; set; }
    }

    public class Sale
    {
        public string SaleID { get; set; }
        public string SalePosCodeID { get; set; }
        public string NrPedidoPos { get; set; }
        public List<SalePaymentType> SalePaymentType { get; set; }
    }

    public class SalePaymentType
    {
        public string NrAutorizacao { get; set; }
        public string TEFCartao { get; set; }
    }
}
