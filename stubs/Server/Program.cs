// Stands in for the customer's back-office server: the start (arguments, seed) and the PostgREST-style Externo
// table API at the root; the Web API (Web.cs) and the outside services (Servicos.cs) are mapped from here too.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace GardaRen.Stubs.Server
{
    public static class ServidorRetaguarda
    {
        public static void Main(string[] args)
        {
            Criar(args).Run();
        }

        // Arguments: --dados <folder> (store), --urls http://127.0.0.1:<port> or --porta <port>, --seed [file],
        // --smtp <port> (mail receiver on 127.0.0.1).
        public static WebApplication Criar(string[] args)
        {
            string Arg(string nome) => args.SkipWhile(a => a != nome).Skip(1).Take(1).FirstOrDefault(a => !a.StartsWith("--"));
            var pasta = Path.GetFullPath(Arg("--dados") ?? "dados-servidor");
            var urls = Arg("--urls") ?? (Arg("--porta") != null ? "http://127.0.0.1:" + Arg("--porta") : "http://127.0.0.1:5080");

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = new string[0], ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseUrls(urls);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();

            var banco = new Banco(pasta);
            if (args.Contains("--seed") && banco.Vazio)
            {
                var arquivo = Arg("--seed") ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
                lock (banco.Trava)
                {
                    foreach (var t in JsonNode.Parse(File.ReadAllText(arquivo)).AsObject())
                    {
                        var linhas = t.Value.AsArray();
                        var lista = linhas.Select(l => l.AsObject()).ToList();
                        linhas.Clear();
                        foreach (var l in lista)
                            banco.Inserir(t.Key, l);
                    }
                    banco.Salvar();
                }
            }

            Web.Mapear(app, banco);
            Servicos.Mapear(app, banco, pasta, int.TryParse(Arg("--smtp"), out var smtp) ? smtp : 0);
            app.Map("/{recurso}", ctx => Tabelas(ctx, banco));
            return app;
        }

        public static async Task<WebApplication> Iniciar(string pasta, int porta, bool seed, int portaSmtp = 0)
        {
            var args = new List<string> { "--dados", pasta, "--porta", porta.ToString(), "--smtp", portaSmtp.ToString() };
            if (seed)
                args.Add("--seed");
            var app = Criar(args.ToArray());
            await app.StartAsync();
            return app;
        }

        public static readonly JsonSerializerOptions Opcoes = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static IResult Json(JsonNode dados, int status = 200)
        {
            return Results.Text(Banco.SemNulos(dados)?.ToJsonString(Opcoes) ?? "null", "application/json; charset=utf-8", null, status);
        }

        /// <summary>
        /// Error bodies carry only message, where PostgREST also sends code, details and hint.
        /// </summary>
        public static IResult Erro(string mensagem, int status)
        {
            return Results.Text(new JsonObject { ["message"] = mensagem }.ToJsonString(Opcoes), "application/json; charset=utf-8", null, status);
        }

        public static async Task<JsonNode> Corpo(HttpContext ctx)
        {
            var texto = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            return string.IsNullOrWhiteSpace(texto) ? null : JsonNode.Parse(texto);
        }

        private static List<KeyValuePair<string, string>> Parametros(HttpContext ctx)
        {
            return ctx.Request.Query.SelectMany(q => q.Value.Select(v => new KeyValuePair<string, string>(q.Key, v))).ToList();
        }

        private static async Task Tabelas(HttpContext ctx, Banco banco)
        {
            var recurso = (string)ctx.Request.RouteValues["recurso"];
            IResult r;
            try
            {
                var metodo = ctx.Request.Method;
                var corpo = metodo == "POST" || metodo == "PATCH" ? await Corpo(ctx) : null;
                var filtros = Parametros(ctx);
                lock (banco.Trava)
                {
                    if (!banco.Existe(recurso))
                        throw new ErroServidor(404, $"relation \"{recurso}\" does not exist");
                    // The Prefer header is ignored: inserts answer 201 and updates 200, both with
                    // the affected rows, where PostgREST answers 201 and 204 with no body unless
                    // return=representation is asked for.
                    if (metodo == "GET")
                        r = Json(banco.Consultar(recurso, filtros));
                    else if (metodo == "POST")
                    {
                        var linhas = corpo is JsonArray a ? a.Select(x => x.AsObject()).ToList() : new List<JsonObject> { corpo.AsObject() };
                        (corpo as JsonArray)?.Clear();
                        var resposta = new JsonArray();
                        foreach (var l in linhas)
                            resposta.Add(Banco.Copia(banco.Inserir(recurso, l)));
                        banco.Salvar();
                        r = Json(resposta, 201);
                    }
                    else if (metodo == "PATCH")
                    {
                        var resposta = new JsonArray();
                        foreach (var l in banco.Alterar(recurso, filtros, corpo.AsObject()))
                            resposta.Add(Banco.Copia(l));
                        banco.Salvar();
                        r = Json(resposta);
                    }
                    else if (metodo == "DELETE")
                    {
                        banco.Excluir(recurso, filtros);
                        banco.Salvar();
                        r = Results.StatusCode(204);
                    }
                    else
                        r = Erro("método não suportado", 405);
                }
            }
            catch (ErroServidor e)
            {
                r = Erro(e.Message, e.Status);
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is NullReferenceException)
            {
                r = Erro(e.Message, 400);
            }
            await r.ExecuteAsync(ctx);
        }
    }
}
