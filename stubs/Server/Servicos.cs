// Stands in for the outside services the app reaches: the POS Controle terminal cloud (/pos/..., plus the route that
// plays the customer paying on the terminal), the Amazon S3 object store for backups (path-style PUT/GET /{bucket}/{key}),
// an SMTP receiver on a loopback port (each message kept raw in <dados>/emails) and the app update file (/atualizacao/...).
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace GardaRen.Stubs.Server
{
    public static class Servicos
    {
        private static readonly ConcurrentDictionary<string, (string Conta, DateTime Validade)> _tokensPos = new ConcurrentDictionary<string, (string, DateTime)>();

        private static string T(JsonNode n) => Banco.Texto(n);

        public static void Mapear(WebApplication app, Banco banco, string pasta, int portaSmtp)
        {
            MapearPos(app, banco);
            MapearS3(app, Path.Combine(pasta, "s3"));
            var atualizacao = Path.Combine(pasta, "atualizacao");
            Directory.CreateDirectory(atualizacao);
            var apk = Path.Combine(atualizacao, "PedidoApp.apk");
            if (!File.Exists(apk))
            {
                using (var zip = ZipFile.Open(apk, ZipArchiveMode.Create))
                using (var w = new StreamWriter(zip.CreateEntry("AndroidManifest.txt").Open()))
                    w.Write("package=br.com.gardaren.pedido versionName=" + (T(banco.Base("configuracao").FirstOrDefault()?["VersaoMinimaTablet"]) ?? "1.0.0"));
            }
            app.MapGet("/atualizacao/{nome}", (string nome) =>
            {
                var arquivo = Path.Combine(atualizacao, Path.GetFileName(nome));
                return File.Exists(arquivo) ? Results.File(arquivo, "application/vnd.android.package-archive", nome) : Results.NotFound();
            });
            if (portaSmtp > 0)
            {
                var ouvinte = new TcpListener(IPAddress.Loopback, portaSmtp);
                ouvinte.Start();
                app.Lifetime.ApplicationStopping.Register(() => ouvinte.Stop());
                _ = Smtp(ouvinte, Path.Combine(pasta, "emails"));
            }
        }

        // ---- POS terminal cloud ----

        private static IResult RespostaPos(string msg, int codigo)
        {
            return ServidorRetaguarda.Json(new JsonObject { ["msg"] = msg, ["responseCode"] = codigo.ToString() }, codigo);
        }

        // The token is the account's (UsuarioPos): the app keeps one token whichever of its terminals the user picks.
        private static string ContaDoToken(HttpContext ctx)
        {
            var a = ctx.Request.Headers.Authorization.ToString();
            var token = a.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? a.Substring(7).Trim() : "";
            return _tokensPos.TryGetValue(token, out var t) && t.Validade > DateTime.Now ? t.Conta : null;
        }

        private static JsonObject Cobranca(Banco b, string serial, string id)
        {
            return b.Base("pos_cobranca").LastOrDefault(c => T(c["SerialPos"]) == serial && T(c["IDCobranca"]) == id && T(c["Situacao"]) != "cancelada");
        }

        private static void MapearPos(WebApplication app, Banco banco)
        {
            app.MapPost("/pos/auth", async ctx =>
            {
                var c = await ServidorRetaguarda.Corpo(ctx);
                IResult r;
                lock (banco.Trava)
                {
                    var pos = banco.Base("pos_terminal").FirstOrDefault(p => T(p["SerialPos"]) == T(c?["Serial"]));
                    if (pos == null || T(pos["UsuarioPos"]) != T(c["Usuario"]) || T(pos["SenhaPos"]) != T(c["Senha"]) || T(pos["ChaveAssinatura"]) != T(c["ChaveAssinatura"]))
                        r = RespostaPos("Credenciais inválidas para o terminal.", 401);
                    else
                    {
                        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
                        _tokensPos[token] = (T(pos["UsuarioPos"]), DateTime.Now.AddHours(1));
                        r = ServidorRetaguarda.Json(new JsonObject { ["Token"] = token });
                    }
                }
                await r.ExecuteAsync(ctx);
            });

            app.MapPost("/pos/pedidos", async ctx =>
            {
                var c = await ServidorRetaguarda.Corpo(ctx);
                var conta = ContaDoToken(ctx);
                IResult r;
                lock (banco.Trava)
                {
                    var id = T(c?["IDCobranca"]);
                    var serial = T(c?["NumSerialPos"]);
                    if (conta == null)
                        r = RespostaPos("Token inválido ou expirado.", 401);
                    else if (!banco.Base("pos_terminal").Any(p => T(p["SerialPos"]) == serial && T(p["UsuarioPos"]) == conta))
                        r = RespostaPos($"O terminal {serial} não pertence à conta do token.", 403);
                    else if ((c["Itens"] as JsonArray)?.Count is null or 0)
                        r = RespostaPos("Cobrança sem itens.", 400);
                    else if (Cobranca(banco, serial, id) != null)
                        r = RespostaPos($"A cobrança {id} já existe neste terminal.", 409);
                    else
                    {
                        var valor = ((JsonArray)c["Itens"]).Sum(i => decimal.Parse(T(i["Quantidade"]) ?? "0", CultureInfo.InvariantCulture) * decimal.Parse(T(i["Preco"]) ?? "0", CultureInfo.InvariantCulture));
                        banco.Inserir("pos_cobranca", new JsonObject { ["SerialPos"] = serial, ["IDCobranca"] = id, ["Situacao"] = "pendente", ["Valor"] = valor, ["Requisicao"] = Banco.Copia(c) });
                        banco.Salvar();
                        r = RespostaPos("OK", 200);
                    }
                }
                await r.ExecuteAsync(ctx);
            });

            app.MapGet("/pos/pedidos/{id}/pagamento", (HttpContext ctx, string id) =>
            {
                var serial = ctx.Request.Query["serial"].ToString();
                lock (banco.Trava)
                {
                    if (ContaDoToken(ctx) == null)
                        return RespostaPos("Token inválido ou expirado.", 401);
                    var cobranca = Cobranca(banco, serial, id);
                    if (cobranca == null)
                        return RespostaPos($"Cobrança {id} não encontrada.", 404);
                    var vendas = new JsonArray();
                    if (cobranca["Venda"] != null)
                        vendas.Add(Banco.Copia(cobranca["Venda"]));
                    return ServidorRetaguarda.Json(new JsonObject { ["Sales"] = vendas });
                }
            });

            app.MapDelete("/pos/pedidos/{id}", (HttpContext ctx, string id) =>
            {
                var serial = ctx.Request.Query["serial"].ToString();
                lock (banco.Trava)
                {
                    if (ContaDoToken(ctx) == null)
                        return RespostaPos("Token inválido ou expirado.", 401);
                    var cobranca = Cobranca(banco, serial, id);
                    if (cobranca == null || T(cobranca["Situacao"]) != "pendente")
                        return RespostaPos($"Pedido {id} não encontrado ou não pendente no terminal.", 404);
                    cobranca["Situacao"] = "cancelada";
                    banco.Salvar();
                    return RespostaPos("OK", 200);
                }
            });

            // The customer paying at the terminal: {"IDCobranca": "...", "Tipo": "CREDITO"|"DEBITO"|"PIX"}; without an id,
            // the oldest pending charge of that terminal is paid.
            app.MapPost("/pos/terminal/{serial}/pagar", async (HttpContext ctx, string serial) =>
            {
                var c = await ServidorRetaguarda.Corpo(ctx);
                IResult r;
                lock (banco.Trava)
                {
                    var id = T(c?["IDCobranca"]);
                    var cobranca = banco.Base("pos_cobranca").FirstOrDefault(x => T(x["SerialPos"]) == serial && T(x["Situacao"]) == "pendente" && (id == null || T(x["IDCobranca"]) == id));
                    if (cobranca == null)
                        r = RespostaPos("Nenhuma cobrança pendente neste terminal.", 404);
                    else
                    {
                        var tipo = (T(c?["Tipo"]) ?? "CREDITO").ToUpperInvariant();
                        var n = banco.Proximo("pos_venda");
                        var autorizacao = tipo == "PIX" ? "E" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(serial + n))).Substring(0, 31) : (100000 + n * 7919 % 900000).ToString();
                        cobranca["Situacao"] = "paga";
                        cobranca["Venda"] = new JsonObject
                        {
                            ["SaleID"] = n.ToString(),
                            ["SalePosCodeID"] = $"{serial}-{n}",
                            ["NrPedidoPos"] = T(cobranca["IDCobranca"]),
                            ["SalePaymentType"] = new JsonArray(new JsonObject { ["NrAutorizacao"] = autorizacao, ["TEFCartao"] = tipo })
                        };
                        banco.Salvar();
                        r = ServidorRetaguarda.Json(Banco.Copia(cobranca["Venda"]));
                    }
                }
                await r.ExecuteAsync(ctx);
            });
        }

        // ---- S3 (path-style PUT/GET/HEAD/DELETE of objects, as AWSSDK.S3 sends them with ForcePathStyle) ----

        private static void MapearS3(WebApplication app, string raiz)
        {
            string Caminho(string bucket, string chave)
            {
                var p = Path.GetFullPath(Path.Combine(raiz, bucket, chave));
                if (!p.StartsWith(Path.GetFullPath(raiz) + Path.DirectorySeparatorChar))
                    throw new UnauthorizedAccessException();
                return p;
            }
            string Etag(byte[] dados) => "\"" + Convert.ToHexString(MD5.HashData(dados)).ToLowerInvariant() + "\"";
            IResult Inexistente(string chave) => Results.Text($"<?xml version=\"1.0\" encoding=\"UTF-8\"?><Error><Code>NoSuchKey</Code><Message>The specified key does not exist.</Message><Key>{WebUtility.HtmlEncode(chave)}</Key></Error>", "application/xml", null, 404);

            // Checks neither the Authorization signature nor the chunk signatures, and creates a
            // missing bucket folder on the fly, where S3 checks both and answers NoSuchBucket for
            // an unknown bucket; the ETag is the MD5 of the stored bytes, as S3 gives for a plain
            // single-part upload.
            app.MapPut("/{bucket}/{**chave}", async (HttpContext ctx, string bucket, string chave) =>
            {
                var ms = new MemoryStream();
                await ctx.Request.Body.CopyToAsync(ms);
                var dados = ms.ToArray();
                if ((ctx.Request.Headers.ContentEncoding.ToString().Contains("aws-chunked")) || ctx.Request.Headers["x-amz-content-sha256"].ToString().StartsWith("STREAMING-"))
                    dados = Desagrupa(dados);
                var arquivo = Caminho(bucket, chave);
                Directory.CreateDirectory(Path.GetDirectoryName(arquivo));
                await File.WriteAllBytesAsync(arquivo, dados);
                ctx.Response.Headers.ETag = Etag(dados);
                return Results.Ok();
            });

            // Serves every object as application/octet-stream and ignores Range and conditional
            // headers, where S3 returns the Content-Type and metadata stored with the object and
            // honours Range; a missing key on GET gives NoSuchKey XML without the RequestId S3
            // adds.
            app.MapMethods("/{bucket}/{**chave}", new[] { "GET", "HEAD" }, (HttpContext ctx, string bucket, string chave) =>
            {
                var arquivo = Caminho(bucket, chave);
                if (!File.Exists(arquivo))
                    return ctx.Request.Method == "HEAD" ? Results.NotFound() : Inexistente(chave);
                var dados = File.ReadAllBytes(arquivo);
                ctx.Response.Headers.ETag = Etag(dados);
                ctx.Response.Headers.LastModified = File.GetLastWriteTimeUtc(arquivo).ToString("R");
                return Results.Bytes(dados, "application/octet-stream");
            });
        }

        // aws-chunked body: "<hex size>[;chunk-signature=...]\r\n<bytes>\r\n" ... "0...\r\n" then optional trailers.
        private static byte[] Desagrupa(byte[] corpo)
        {
            var saida = new MemoryStream();
            var pos = 0;
            while (pos < corpo.Length)
            {
                var fim = IndiceCrLf(corpo, pos);
                if (fim < 0)
                    break;
                var cabecalho = Encoding.ASCII.GetString(corpo, pos, fim - pos).Split(';')[0].Trim();
                var tamanho = int.Parse(cabecalho, NumberStyles.HexNumber);
                pos = fim + 2;
                if (tamanho == 0)
                    break;
                saida.Write(corpo, pos, tamanho);
                pos += tamanho + 2;
            }
            return saida.ToArray();
        }

        private static int IndiceCrLf(byte[] b, int inicio)
        {
            for (var i = inicio; i < b.Length - 1; i++)
                if (b[i] == '\r' && b[i + 1] == '\n')
                    return i;
            return -1;
        }

        // ---- SMTP receiver ----

        private static readonly Regex _endereco = new Regex(@"<\s*([^<>\s@]+@[^<>\s@]+\.[^<>\s@]+)\s*>");

        private static async Task Smtp(TcpListener ouvinte, string pasta)
        {
            Directory.CreateDirectory(pasta);
            try
            {
                while (true)
                {
                    var cliente = await ouvinte.AcceptTcpClientAsync();
                    _ = Task.Run(() => Sessao(cliente, pasta));
                }
            }
            catch (Exception)
            {
            }
        }

        private static async Task Sessao(TcpClient cliente, string pasta)
        {
            using (cliente)
            using (var rede = cliente.GetStream())
            using (var leitor = new StreamReader(rede, new UTF8Encoding(false)))
            using (var escritor = new StreamWriter(rede, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true })
            {
                await escritor.WriteLineAsync("220 127.0.0.1 ESMTP GardaRen");
                string de = null;
                var para = new System.Collections.Generic.List<string>();
                string linha;
                while ((linha = await leitor.ReadLineAsync()) != null)
                {
                    var comando = linha.Split(' ')[0].ToUpperInvariant();
                    if (comando == "EHLO")
                        await escritor.WriteLineAsync("250-127.0.0.1\r\n250-AUTH PLAIN LOGIN\r\n250-8BITMIME\r\n250 SIZE 52428800");
                    else if (comando == "HELO" || comando == "NOOP")
                        await escritor.WriteLineAsync("250 OK");
                    else if (comando == "AUTH")
                    {
                        // Accepts any credentials: it reads and discards the LOGIN username and
                        // password lines, or the one PLAIN line when no initial response was sent,
                        // and always answers 235, where an SMTP server checks them and answers 535
                        // on a mismatch.
                        var partes = linha.Split(' ');
                        if (partes.Length > 1 && partes[1].ToUpperInvariant() == "LOGIN")
                        {
                            if (partes.Length < 3)
                            {
                                await escritor.WriteLineAsync("334 VXNlcm5hbWU6");
                                await leitor.ReadLineAsync();
                            }
                            await escritor.WriteLineAsync("334 UGFzc3dvcmQ6");
                            await leitor.ReadLineAsync();
                        }
                        else if (partes.Length == 2)
                        {
                            await escritor.WriteLineAsync("334 ");
                            await leitor.ReadLineAsync();
                        }
                        await escritor.WriteLineAsync("235 2.7.0 Authentication successful");
                    }
                    else if (comando == "MAIL")
                    {
                        // Takes the first angle-bracketed address on the line, so the null sender
                        // <> gets 501, where an SMTP server accepts a null reverse-path.
                        var m = _endereco.Match(linha);
                        de = m.Success ? m.Groups[1].Value : null;
                        para.Clear();
                        await escritor.WriteLineAsync(m.Success ? "250 OK" : "501 5.1.7 Bad sender address syntax");
                    }
                    else if (comando == "RCPT")
                    {
                        // Accepts RCPT even before MAIL, where an SMTP server answers 503;
                        // recipients added that way are dropped by the next MAIL, which clears the
                        // list.
                        var m = _endereco.Match(linha);
                        if (m.Success)
                            para.Add(m.Groups[1].Value);
                        await escritor.WriteLineAsync(m.Success ? "250 OK" : "501 5.1.3 Bad recipient address syntax");
                    }
                    else if (comando == "DATA")
                    {
                        if (de == null || para.Count == 0)
                        {
                            await escritor.WriteLineAsync("503 5.5.1 Need MAIL and RCPT first");
                            continue;
                        }
                        await escritor.WriteLineAsync("354 End data with <CR><LF>.<CR><LF>");
                        var mensagem = new StringBuilder();
                        // Reads up to the line holding a single dot and undoes dot-stuffing, but
                        // does not enforce the 52428800-byte SIZE it advertises in its EHLO reply,
                        // where a server advertising SIZE may refuse a larger message with 552.
                        while ((linha = await leitor.ReadLineAsync()) != null && linha != ".")
                            mensagem.Append(linha.StartsWith("..") ? linha.Substring(1) : linha).Append("\r\n");
                        var nome = $"{DateTime.Now:yyyyMMdd-HHmmss-fff}-{Guid.NewGuid().ToString("N").Substring(0, 6)}.eml";
                        var envelope = $"X-Envelope-From: {de}\r\nX-Envelope-To: {string.Join(", ", para)}\r\n";
                        await File.WriteAllTextAsync(Path.Combine(pasta, nome), envelope + mensagem);
                        de = null;
                        para.Clear();
                        await escritor.WriteLineAsync("250 2.0.0 OK queued as " + nome);
                    }
                    else if (comando == "RSET")
                    {
                        de = null;
                        para.Clear();
                        await escritor.WriteLineAsync("250 OK");
                    }
                    else if (comando == "QUIT")
                    {
                        await escritor.WriteLineAsync("221 Bye");
                        break;
                    }
                    else
                        await escritor.WriteLineAsync("502 5.5.2 Command not recognized");
                }
            }
        }
    }
}
