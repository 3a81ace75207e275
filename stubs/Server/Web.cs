// Stands in for the customer's back-office Web JSON API (/api/...): login with a bearer token, catalogue reads,
// tablet seats, customer upload, and the fiscal side (emission numbered per model and series with a plain,
// deterministic authorisation, cancellation, reversal, deletion, number-range voiding) over the same store.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace GardaRen.Stubs.Server
{
    /// <summary>
    /// Serves an imitation of the back-office JSON API on ASP.NET Core minimal routes and wraps
    /// every reply as an object with code, message and data. Login matches username and password
    /// against the funcionario rows and maps a random hex token to the employee code in a
    /// process-wide dictionary that this code never prunes. Every other route goes through Tratar,
    /// which rejects a missing or unknown Bearer token, runs the handler under banco.Trava and
    /// calls Salvar whenever a request body was read. Catalogue reads return rows, and the tablet
    /// views keep only rows whose DhAlteracao is after DhUltimaSincronizacao and drop Senha. Fiscal
    /// routes find a movement by CdPedidoExterno or GuidMovel and take document numbers from a
    /// counter per model and series that skips voided ranges. They store each reply on the
    /// movement, so repeating a finished operation returns the stored reply, and they build the
    /// key, XML, receipt text and PDF through Documentos.
    /// </summary>
    public static class Web
    {
        private static readonly ConcurrentDictionary<string, int> _tokens = new ConcurrentDictionary<string, int>();
        private static readonly CultureInfo _inv = CultureInfo.InvariantCulture;

        private static IResult Envelope(JsonNode dados, string mensagem = "", int code = 20000, int status = 200)
        {
            return ServidorRetaguarda.Json(new JsonObject { ["code"] = code, ["message"] = mensagem, ["data"] = dados }, status);
        }

        private static JsonObject Itens(IEnumerable<JsonNode> itens) => new JsonObject { ["items"] = new JsonArray(itens.ToArray()) };

        private static string T(JsonNode n) => Banco.Texto(n);

        private static int I(JsonNode n) => int.TryParse(T(n), NumberStyles.Any, _inv, out var v) ? v : (decimal.TryParse(T(n), NumberStyles.Any, _inv, out var d) ? (int)d : 0);

        private static decimal D(JsonNode n) => decimal.TryParse(T(n), NumberStyles.Any, _inv, out var v) ? v : 0m;

        public static void Mapear(WebApplication app, Banco banco)
        {
            app.MapPost("/api/usuario/authenticate", async ctx =>
            {
                var corpo = await ServidorRetaguarda.Corpo(ctx);
                IResult r;
                lock (banco.Trava)
                {
                    var usuario = banco.Base("funcionario").FirstOrDefault(f => T(f["Username"]) == T(corpo?["username"]) && T(f["Username"]) != null);
                    if (usuario == null || T(usuario["Senha"]) != T(corpo?["password"]))
                        r = Envelope(null, "Usuário ou senha inválidos.", 40100, 401);
                    else if (T(usuario["Inativo"]) == "true")
                        r = Envelope(null, "Usuário inativo.", 40100, 401);
                    else
                    {
                        var token = Convert.ToHexString(Guid.NewGuid().ToByteArray()).ToLowerInvariant();
                        _tokens[token] = I(usuario["CdFuncionario"]);
                        r = Envelope(new JsonObject { ["token"] = token });
                    }
                }
                await r.ExecuteAsync(ctx);
            });

            Get(app, banco, "data-hora", (b, q) => JsonValue.Create(Banco.Agora()));
            Get(app, banco, "empresa", (b, q) => b.Linhas("empresa").FirstOrDefault());
            Get(app, banco, "email", (b, q) => b.Linhas("email").FirstOrDefault());
            Get(app, banco, "configuracao", (b, q) => new JsonObject { ["CdCondicaoPagamento"] = Banco.Copia(b.Base("configuracao").FirstOrDefault()?["CdCondicaoPagamento"]) });
            Get(app, banco, "empresa-inscricoes", (b, q) => Itens(b.Linhas("empresa_inscricoes")));
            Get(app, banco, "produto/lista-id", (b, q) => Itens(b.Linhas("produto").Select(l => Banco.Copia(l["CdProdutoExterno"]))));
            Get(app, banco, "pessoa/lista-id", (b, q) => Itens(b.Linhas("pessoa").Select(l => Banco.Copia(l["cd_pessoa"]))));
            Get(app, banco, "condicao-pagamento/lista-id", (b, q) => Itens(b.Linhas("condicao").Select(l => Banco.Copia(l["cd_condicao"]))));
            Get(app, banco, "empresa-inscricoes/lista-id", (b, q) => Itens(b.Linhas("empresa_inscricoes").Select(l => Banco.Copia(l["CdEmpresaInscricoesExterno"]))));
            Get(app, banco, "movimento/lista-id", (b, q) => Itens(b.Base("movimento").Where(m => T(m["Situacao"]) == "cancelado" || T(m["Situacao"]) == "estornado").Select(m => Banco.Copia(m["CdMovimento"]))));
            foreach (var (rota, recurso) in new[] { ("cidade", "cidade"), ("produto", "produto_tablet"), ("usuario", "funcionario_tablet"), ("pessoa", "pessoa_tablet"), ("condicao-pagamento", "condicao_tablet"), ("tipo-movimento", "tipo_movimento") })
            {
                Get(app, banco, rota, (b, q) =>
                {
                    var desde = q["DhUltimaSincronizacao"].FirstOrDefault() ?? "0001-01-01T00:00:00.000";
                    var linhas = Banco.Filtra(b.Linhas(recurso), new[] { new KeyValuePair<string, string>("DhAlteracao", "gt." + desde) });
                    linhas.ForEach(l => l.Remove("Senha"));
                    return Itens(linhas);
                });
            }

            Post(app, banco, "tablet/insert", (b, c, ctx) => InserirTablet(b, c));
            Post(app, banco, "pessoa/tablet", (b, c, ctx) => GravarPessoa(b, c, 0));
            app.MapPut("/api/pessoa/tablet/{id:int}", ctx => Tratar(ctx, banco, (b, c) => GravarPessoa(b, c, int.Parse((string)ctx.Request.RouteValues["id"]))));
            Post(app, banco, "fiscal/emite/tablet", (b, c, ctx) => Emitir(b, c.AsObject(), true, ctx.Request.Headers["tamanho"].ToString()));
            Post(app, banco, "fiscal/nao-emite/tablet", (b, c, ctx) => Emitir(b, c.AsObject(), false, ctx.Request.Headers["tamanho"].ToString()));
            Post(app, banco, "fiscal/cancela/tablet", (b, c, ctx) => Cancelar(b, c.AsObject()));
            Post(app, banco, "fiscal/estorno/tablet", (b, c, ctx) => Estornar(b, c.AsObject(), ctx.Request.Headers["tamanho"].ToString()));
            Post(app, banco, "movimento/delete/tablet", (b, c, ctx) => ExcluirMovimento(b, c.AsObject()));
            Post(app, banco, "movimento/inutilizar-faixa/tablet", (b, c, ctx) => Inutilizar(b, c.AsObject()));
        }

        private static void Get(WebApplication app, Banco banco, string rota, Func<Banco, IQueryCollection, JsonNode> acao)
        {
            app.MapGet("/api/" + rota, ctx => Tratar(ctx, banco, (b, c) => Envelope(acao(b, ctx.Request.Query))));
        }

        private static void Post(WebApplication app, Banco banco, string rota, Func<Banco, JsonNode, HttpContext, IResult> acao)
        {
            app.MapPost("/api/" + rota, ctx => Tratar(ctx, banco, (b, c) => acao(b, c, ctx)));
        }

        private static async Task Tratar(HttpContext ctx, Banco banco, Func<Banco, JsonNode, IResult> acao)
        {
            IResult r;
            var autorizacao = ctx.Request.Headers.Authorization.ToString();
            var token = autorizacao.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? autorizacao.Substring(7).Trim() : "";
            if (!_tokens.ContainsKey(token))
                r = Envelope(null, "Token inválido ou expirado.", 40100, 401);
            else
            {
                var corpo = ctx.Request.Method == "GET" ? null : await ServidorRetaguarda.Corpo(ctx);
                lock (banco.Trava)
                {
                    r = acao(banco, corpo);
                    if (corpo != null)
                        banco.Salvar();
                }
            }
            await r.ExecuteAsync(ctx);
        }

        // ---- tablets and customers ----

        private static IResult InserirTablet(Banco b, JsonNode c)
        {
            var serial = T(c["SerialTablet"]);
            var tablet = b.Base("tablet_autorizado").FirstOrDefault(t => T(t["serial_tablet"]) == serial && serial != null);
            var empresa = T(b.Base("empresa").FirstOrDefault()?["CdEmpresa"]);
            var dados = new JsonObject
            {
                ["serial_tablet"] = serial,
                ["modelo_tablet"] = T(c["ModeloTablet"]),
                ["sistema_tablet"] = T(c["SistemaTablet"]),
                ["versao_tablet"] = T(c["VersaoTablet"]),
                ["dt_ultimo_acesso"] = Banco.Agora(),
                ["inativo"] = false
            };
            try
            {
                if (tablet == null)
                {
                    dados["cd_empresa"] = empresa == null ? null : int.Parse(empresa);
                    dados["nome_interno"] = T(c["NomeInterno"]);
                    tablet = b.Inserir("tablet_autorizado", dados);
                }
                else
                    b.Alterar("tablet_autorizado", new[] { new KeyValuePair<string, string>("cd_tablet_autorizado", "eq." + T(tablet["cd_tablet_autorizado"])) }, dados);
            }
            catch (ErroServidor e)
            {
                return Envelope(null, e.Message + " Verifique se o limite da sua conta não foi atingido.");
            }
            return Envelope(new JsonObject
            {
                ["CdTabletAutorizado"] = Banco.Copia(tablet["cd_tablet_autorizado"]),
                ["SerialTablet"] = serial,
                ["NomeInterno"] = T(tablet["nome_interno"]) ?? T(c["NomeInterno"]),
                ["SistemaTablet"] = T(tablet["sistema_tablet"]),
                ["VersaoTablet"] = T(tablet["versao_tablet"]),
                ["ModeloTablet"] = T(tablet["modelo_tablet"])
            });
        }

        private static readonly string[] _pessoaExtras = { "Isento", "CdTabelaPreco", "CdCondicao", "TipoVenda", "Cliente", "Fornecedor", "Observacao" };

        private static IResult GravarPessoa(Banco b, JsonNode c, int id)
        {
            var inverso = Banco.PessoaVisao.ToDictionary(p => p.Value, p => p.Key);
            var linha = new JsonObject();
            foreach (var p in c.AsObject())
            {
                if (inverso.TryGetValue(p.Key, out var coluna))
                    linha[coluna] = Banco.Copia(p.Value);
                else if (_pessoaExtras.Contains(p.Key))
                    linha[p.Key] = Banco.Copia(p.Value);
            }
            if (T(linha["inscricao_e"]) == null && T(c["Isento"]) == "true")
                linha["inscricao_e"] = "ISENTO";
            linha.Remove("cd_pessoa");
            JsonObject gravada;
            if (id > 0)
            {
                gravada = b.Alterar("pessoa", new[] { new KeyValuePair<string, string>("cd_pessoa", "eq." + id) }, linha).FirstOrDefault();
                if (gravada == null)
                    return Envelope(null, $"Pessoa {id} não encontrada.");
            }
            else
                gravada = b.Inserir("pessoa", linha);
            var visao = b.Linhas("pessoa_tablet").First(p => T(p["CdPessoaExterno"]) == T(gravada["cd_pessoa"]));
            return Envelope(visao);
        }

        // ---- fiscal ----

        private static JsonObject Movimento(Banco b, JsonObject pedido)
        {
            var guid = T(pedido["GuidMovel"]);
            var cd = I(pedido["CdPedidoExterno"]);
            return b.Base("movimento").FirstOrDefault(m => (cd > 0 && I(m["CdMovimento"]) == cd) || (!string.IsNullOrEmpty(guid) && T(m["GuidMovel"]) == guid));
        }

        private static JsonObject Retorno(bool sucesso, string mensagem, JsonObject mov, int codigo = 0, string evento = null)
        {
            return new JsonObject
            {
                ["Sucesso"] = sucesso,
                ["Mensagem"] = mensagem,
                ["CdMovimento"] = mov == null ? 0 : I(mov["CdMovimento"]),
                ["NumeroDocumento"] = mov == null ? 0 : I(mov["NumeroDocumento"]),
                ["CodigoSituacaoSefaz"] = codigo,
                ["DescricaoEvento"] = evento ?? mensagem,
                ["ListaItens"] = mov?["ListaItens"] == null ? new JsonArray() : Banco.Copia(mov["ListaItens"])
            };
        }

        private static bool Inutilizado(Banco b, int modelo, int serie, int numero)
        {
            return b.Base("inutilizacao").Any(f => I(f["CdModelo"]) == modelo && I(f["Serie"]) == serie && I(f["NrInicial"]) <= numero && numero <= I(f["NrFinal"]));
        }

        private static int ProximoNumero(Banco b, int modelo, int serie)
        {
            int n;
            do
                n = (int)b.Proximo($"numero.{modelo}.{serie}");
            while (Inutilizado(b, modelo, serie, n));
            return n;
        }

        private static IResult Emitir(Banco b, JsonObject pedido, bool emitir, string tamanho)
        {
            var mov = Movimento(b, pedido);
            var situacao = T(mov?["Situacao"]);
            if (situacao == "emitido" || situacao == "cancelado" || situacao == "estornado" || (situacao == "nao-emitido" && !emitir))
                return Envelope(Banco.Copia(mov["Retorno"]));

            // An NFC-e from the tablet names no movement type: the back office uses its model-65 type.
            var tipo = I(pedido["CdTipoMovimento"]) == 0 && T(pedido["Nfe"]) != "true"
                ? b.Base("tipo_movimento").FirstOrDefault(t => I(t["CdModelo"]) == 65)
                : b.Base("tipo_movimento").FirstOrDefault(t => I(t["CdTipoMovimento"]) == I(pedido["CdTipoMovimento"]));
            var itens = pedido["ItemPedidoList"] as JsonArray ?? new JsonArray();
            var modelo = I(tipo?["CdModelo"]);
            var serie = Math.Max(1, I(tipo?["Serie"]));
            string recusa = null;
            if (tipo == null)
                recusa = I(pedido["CdTipoMovimento"]) == 0 ? "Rejeição: tipo de movimento de NFC-e (modelo 65) não cadastrado." : $"Rejeição: tipo de movimento {I(pedido["CdTipoMovimento"])} não cadastrado.";
            else if (itens.Count == 0)
                recusa = "Rejeição: movimento sem itens.";
            else if (I(pedido["NumeroPedido"]) > 0 && Inutilizado(b, modelo, serie, I(pedido["NumeroPedido"])))
                recusa = $"Rejeição: número {I(pedido["NumeroPedido"])} da série {serie} inutilizado.";

            if (mov == null)
                mov = b.Inserir("movimento", new JsonObject { ["GuidMovel"] = T(pedido["GuidMovel"]), ["CdPedidoInterno"] = I(pedido["CdPedidoInterno"]) });
            var pedidoGuardado = (JsonObject)Banco.Copia(pedido);
            pedidoGuardado.Remove("Arquivo");
            pedidoGuardado.Remove("XmlEmissao");
            mov["Pedido"] = pedidoGuardado;
            mov["CdModelo"] = modelo;
            mov["Serie"] = serie;
            mov["CdEmpresa"] = I(pedido["CdEmpresa"]);
            var anteriores = (mov["ListaItens"] as JsonArray)?.ToDictionary(x => I(x["CdItemMovimentoInterno"]), x => I(x["CdItemMovimentoExterno"])) ?? new Dictionary<int, int>();
            var lista = new JsonArray();
            foreach (var item in itens)
            {
                var interno = I(item["CdItemPedidoInterno"]);
                var externo = anteriores.TryGetValue(interno, out var e) ? e : (int)b.Proximo("item_movimento");
                lista.Add(new JsonObject { ["CdItemMovimentoInterno"] = interno, ["CdItemMovimentoExterno"] = externo });
            }
            mov["ListaItens"] = lista;
            mov["DhAlteracao"] = Banco.Agora();

            JsonObject retorno;
            if (recusa != null)
            {
                mov["Situacao"] = "rejeitado";
                retorno = Retorno(false, recusa, mov);
            }
            else if (!emitir)
            {
                mov["Situacao"] = "nao-emitido";
                mov["NumeroDocumento"] = I(pedido["NumeroPedido"]);
                retorno = Retorno(true, "Movimento registrado sem emissão fiscal.", mov);
            }
            else
            {
                mov["Situacao"] = "emitido";
                mov["NumeroDocumento"] = ProximoNumero(b, modelo, serie);
                mov["DhEmissao"] = Banco.Agora();
                mov["Chave"] = Documentos.Chave(b, mov);
                var nome = modelo == 55 ? "NF-e" : "NFC-e";
                retorno = Retorno(true, $"{nome} {I(mov["NumeroDocumento"])} autorizada.", mov, 100, "Autorizado o uso da NF-e");
                retorno["XmlEmissao"] = Documentos.Xml(b, mov);
                if (modelo == 55)
                    retorno["PdfBase64"] = Convert.ToBase64String(Documentos.Pdf(Documentos.Texto(b, mov, 80, null)));
                else
                    retorno["ImpressaoBase64"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(Documentos.Texto(b, mov, tamanho == "80" ? 48 : 32, null)));
            }
            mov["Retorno"] = retorno;
            return Envelope(Banco.Copia(retorno), T(retorno["Mensagem"]));
        }

        private static IResult Cancelar(Banco b, JsonObject pedido)
        {
            var mov = Movimento(b, pedido);
            var situacao = T(mov?["Situacao"]);
            if (situacao == "cancelado")
                return Envelope(Banco.Copia(mov["Retorno"]));
            if (situacao != "emitido" && situacao != "nao-emitido")
                return Envelope(Retorno(false, "Movimento não emitido ou não encontrado.", mov));
            var modelo = I(mov["CdModelo"]);
            var prazo = modelo == 55 ? TimeSpan.FromHours(24) : TimeSpan.FromMinutes(30);
            if (situacao == "emitido" && DateTime.Now - DateTime.Parse(T(mov["DhEmissao"]), _inv) > prazo)
                return Envelope(Retorno(false, "Rejeição: Prazo de Cancelamento superior ao previsto na Legislação", mov, 501));
            var nome = modelo == 55 ? "NF-e" : "NFC-e";
            mov["Situacao"] = "cancelado";
            mov["DhCancelamento"] = Banco.Agora();
            mov["DhAlteracao"] = Banco.Agora();
            var retorno = Retorno(true, $"{nome} {I(mov["NumeroDocumento"])} Cancelada", mov, 135, "Evento registrado e vinculado a NF-e");
            retorno["XmlEmissao"] = Documentos.XmlEvento(mov, "110111", "Cancelamento");
            retorno["ImpressaoBase64"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(Documentos.Texto(b, mov, 32, "CANCELADA")));
            mov["Retorno"] = retorno;
            return Envelope(Banco.Copia(retorno), T(retorno["Mensagem"]));
        }

        private static IResult Estornar(Banco b, JsonObject pedido, string tamanho)
        {
            var mov = Movimento(b, pedido);
            if (T(mov?["Situacao"]) == "estornado")
                return Envelope(Banco.Copia(mov["RetornoEstorno"]));
            if (T(mov?["Situacao"]) != "emitido")
                return Envelope(Retorno(false, "Somente um movimento emitido pode ser estornado.", mov));
            var modelo = I(mov["CdModelo"]);
            var serie = I(mov["Serie"]);
            var estorno = b.Inserir("movimento", new JsonObject
            {
                ["CdModelo"] = modelo, ["Serie"] = serie, ["Situacao"] = "emitido", ["Estorno"] = true,
                ["CdMovimentoOrigem"] = Banco.Copia(mov["CdMovimento"]), ["Pedido"] = Banco.Copia(mov["Pedido"]),
                ["NumeroDocumento"] = ProximoNumero(b, modelo, serie), ["DhEmissao"] = Banco.Agora(), ["CdEmpresa"] = Banco.Copia(mov["CdEmpresa"])
            });
            estorno["Chave"] = Documentos.Chave(b, estorno);
            mov["Situacao"] = "estornado";
            mov["DhAlteracao"] = Banco.Agora();
            var retorno = Retorno(true, $"Estorno autorizado: NF-e de entrada {I(estorno["NumeroDocumento"])}.", mov, 100, "Autorizado o uso da NF-e de estorno");
            retorno["XmlEmissao"] = Documentos.Xml(b, estorno);
            retorno["PdfBase64"] = Convert.ToBase64String(Documentos.Pdf(Documentos.Texto(b, estorno, 80, "ESTORNO")));
            mov["RetornoEstorno"] = retorno;
            return Envelope(Banco.Copia(retorno), T(retorno["Mensagem"]));
        }

        private static IResult ExcluirMovimento(Banco b, JsonObject pedido)
        {
            var mov = Movimento(b, pedido);
            if (mov == null)
                return Envelope(false, "Movimento não encontrado no servidor.");
            var situacao = T(mov["Situacao"]);
            if (situacao == "emitido" || situacao == "cancelado" || situacao == "estornado")
                return Envelope(false, "Movimento já emitido não pode ser excluído; faça o cancelamento.");
            b.Base("movimento").Remove(mov);
            return Envelope(true, "Movimento excluído.");
        }

        private static IResult Inutilizar(Banco b, JsonObject faixa)
        {
            int modelo = I(faixa["CdModelo"]), serie = I(faixa["Serie"]), ini = I(faixa["NrInicial"]), fim = I(faixa["NrFinal"]);
            if (ini <= 0 || fim < ini)
                return Envelope(false, "Faixa inválida: o número inicial deve ser maior que zero e não maior que o final.");
            if ((T(faixa["Justificativa"]) ?? "").Trim().Length < 15)
                return Envelope(false, "A justificativa deve ter ao menos 15 caracteres.");
            if (b.Base("movimento").Any(m => I(m["CdModelo"]) == modelo && I(m["Serie"]) == serie && I(m["NumeroDocumento"]) >= ini && I(m["NumeroDocumento"]) <= fim))
                return Envelope(false, "Rejeição: a faixa contém números já utilizados.");
            if (b.Base("inutilizacao").Any(f => I(f["CdModelo"]) == modelo && I(f["Serie"]) == serie && I(f["NrInicial"]) <= fim && ini <= I(f["NrFinal"])))
                return Envelope(false, "Rejeição: a faixa sobrepõe uma inutilização anterior.");
            var linha = (JsonObject)Banco.Copia(faixa);
            linha["DhInutilizacao"] = Banco.Agora();
            b.Inserir("inutilizacao", linha);
            return Envelope(true, "Faixa inutilizada.");
        }
    }

    // The documents generated from a stored movement: access key, XML, a receipt text and a one-page PDF.
    public static class Documentos
    {
        private static readonly CultureInfo _inv = CultureInfo.InvariantCulture;

        private static string T(JsonNode n) => Banco.Texto(n);

        private static decimal D(JsonNode n) => decimal.TryParse(T(n), NumberStyles.Any, _inv, out var v) ? v : 0m;

        private static string Digitos(string s) => new string((s ?? "").Where(char.IsDigit).ToArray());

        public static string Chave(Banco b, JsonObject mov)
        {
            var empresa = b.Base("empresa").FirstOrDefault();
            var dh = DateTime.Parse(T(mov["DhEmissao"]), _inv);
            var corpo = "35" + dh.ToString("yyMM") + Digitos(T(empresa?["Cnpj"])).PadLeft(14, '0') + D(mov["CdModelo"]).ToString("00")
                + D(mov["Serie"]).ToString("000") + D(mov["NumeroDocumento"]).ToString("000000000") + "1" + D(mov["CdMovimento"]).ToString("00000000");
            var soma = 0;
            for (int i = corpo.Length - 1, peso = 2; i >= 0; i--, peso = peso == 9 ? 2 : peso + 1)
                soma += (corpo[i] - '0') * peso;
            var dv = 11 - soma % 11;
            return corpo + (dv >= 10 ? 0 : dv);
        }

        private static IEnumerable<(string Codigo, string Descricao, string Qtd, string Unit, decimal Total)> Itens(Banco b, JsonObject mov)
        {
            foreach (var item in mov["Pedido"]?["ItemPedidoList"] as JsonArray ?? new JsonArray())
            {
                var produto = b.Buscar("produto", "CdProdutoExterno", item["CdProduto"]);
                var total = item["ValorTotal"] != null ? D(item["ValorTotal"]) : D(item["Quantidade"]) * D(item["PrUnitario"]);
                yield return (T(produto?["Codigo"]) ?? T(item["CdProduto"]), T(produto?["Descricao"]) ?? T(item["Descricao"]) ?? "", T(item["Quantidade"]), T(item["PrUnitario"]), total);
            }
        }

        // The movement's total as the app sent it (general discount and surcharge included); the items' sum when it names none.
        private static decimal Total(Banco b, JsonObject mov)
            => mov["Pedido"]?["ValorPedido"] != null ? D(mov["Pedido"]["ValorPedido"]) : Itens(b, mov).Sum(i => i.Total);

        private static string Destinatario(Banco b, JsonObject pedido)
        {
            var doc = Digitos(T(pedido?["DocumentoEmissao"]));
            if (doc.Length == 0)
            {
                var pessoa = b.Buscar("pessoa", "cd_pessoa", pedido?["CdPessoaExterno"]);
                doc = Digitos(T(pessoa?["cpf"]) ?? T(pessoa?["cnpj"]));
            }
            return doc;
        }

        public static string Xml(Banco b, JsonObject mov)
        {
            var empresa = b.Base("empresa").FirstOrDefault();
            var pedido = mov["Pedido"] as JsonObject;
            var doc = Destinatario(b, pedido);
            var itens = Itens(b, mov).ToList();
            var nItem = 0;
            var xml = new XElement("nfeProc",
                new XElement("NFe", new XElement("infNFe", new XAttribute("Id", "NFe" + T(mov["Chave"])),
                    new XElement("ide", new XElement("mod", T(mov["CdModelo"])), new XElement("serie", T(mov["Serie"])), new XElement("nNF", T(mov["NumeroDocumento"])),
                        new XElement("dhEmi", T(mov["DhEmissao"])), new XElement("tpNF", mov["Estorno"] != null ? 0 : 1), new XElement("tpAmb", T(empresa?["Homologacao"]) == "true" ? 2 : 1)),
                    new XElement("emit", new XElement("CNPJ", Digitos(T(empresa?["Cnpj"]))), new XElement("xNome", T(empresa?["Nome"])), new XElement("IE", T(pedido?["InscricaoEstadualPedido"]) ?? T(empresa?["InscricaoEstadual"]))),
                    doc.Length == 0 ? null : new XElement("dest", new XElement(doc.Length == 14 ? "CNPJ" : "CPF", doc)),
                    itens.Select(i => new XElement("det", new XAttribute("nItem", ++nItem), new XElement("prod", new XElement("cProd", i.Codigo), new XElement("xProd", i.Descricao),
                        new XElement("qCom", i.Qtd), new XElement("vUnCom", i.Unit), new XElement("vProd", i.Total.ToString("0.00", _inv))))),
                    new XElement("total", new XElement("ICMSTot", new XElement("vNF", Total(b, mov).ToString("0.00", _inv)))),
                    string.IsNullOrEmpty(T(pedido?["NumeroAutorizacao"])) ? null : new XElement("pag", new XElement("detPag", new XElement("card", new XElement("cAut", T(pedido["NumeroAutorizacao"]))))))),
                new XElement("protNFe", new XElement("infProt", new XElement("chNFe", T(mov["Chave"])), new XElement("cStat", 100), new XElement("xMotivo", "Autorizado o uso da NF-e"),
                    new XElement("nProt", "1" + T(mov["Chave"]).Substring(0, 14)))));
            return xml.ToString(SaveOptions.DisableFormatting);
        }

        public static string XmlEvento(JsonObject mov, string tipo, string descricao)
        {
            return new XElement("procEventoNFe", new XElement("evento", new XElement("infEvento", new XElement("chNFe", T(mov["Chave"])), new XElement("tpEvento", tipo),
                new XElement("descEvento", descricao), new XElement("dhEvento", Banco.Agora()))),
                new XElement("retEvento", new XElement("infEvento", new XElement("cStat", 135), new XElement("xMotivo", "Evento registrado e vinculado a NF-e")))).ToString(SaveOptions.DisableFormatting);
        }

        public static string Texto(Banco b, JsonObject mov, int largura, string marca)
        {
            var empresa = b.Base("empresa").FirstOrDefault();
            var s = new StringBuilder();
            void Linha(string texto) => s.AppendLine(texto.Length > largura ? texto.Substring(0, largura) : texto);
            void Par(string a, string c) => Linha(a.Length + c.Length + 1 > largura ? a.Substring(0, Math.Max(0, largura - c.Length - 1)) + " " + c : a.PadRight(largura - c.Length) + c);
            var traco = new string('-', largura);
            Linha(T(empresa?["Nome"]) ?? "");
            Linha("CNPJ " + (T(empresa?["Cnpj"]) ?? ""));
            Linha(traco);
            Linha((I(mov["CdModelo"]) == 55 ? "DANFE NF-e" : "DANFE NFC-e") + $" {T(mov["NumeroDocumento"])} serie {T(mov["Serie"])}");
            if (marca != null)
                Linha("*** " + marca + " ***");
            Linha(T(mov["DhEmissao"]) ?? "");
            Linha(traco);
            foreach (var i in Itens(b, mov))
            {
                Linha($"{i.Codigo} {i.Descricao}");
                Par($"  {i.Qtd} x {i.Unit}", i.Total.ToString("0.00", _inv));
            }
            Linha(traco);
            Par("TOTAL R$", Total(b, mov).ToString("0.00", _inv));
            var doc = Destinatario(b, mov["Pedido"] as JsonObject);
            Linha(doc.Length == 0 ? "CONSUMIDOR NAO IDENTIFICADO" : "CONSUMIDOR " + doc);
            Linha("Chave de acesso:");
            var chave = T(mov["Chave"]) ?? "";
            for (var p = 0; p < chave.Length; p += largura)
                Linha(chave.Substring(p, Math.Min(largura, chave.Length - p)));
            return s.ToString();
        }

        private static int I(JsonNode n) => (int)D(n);

        public static byte[] Pdf(string texto)
        {
            var conteudo = new StringBuilder("BT /F1 9 Tf 36 806 Td 11 TL\n");
            foreach (var linha in texto.Replace("\r", "").Split('\n'))
                conteudo.Append('(').Append(linha.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
            conteudo.Append("ET");
            var latin = Encoding.Latin1;
            var objetos = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>",
                $"<< /Length {latin.GetByteCount(conteudo.ToString())} >>\nstream\n{conteudo}\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var posicoes = new List<int>();
            for (var i = 0; i < objetos.Length; i++)
            {
                posicoes.Add(latin.GetByteCount(pdf.ToString()));
                pdf.Append($"{i + 1} 0 obj\n{objetos[i]}\nendobj\n");
            }
            var xref = latin.GetByteCount(pdf.ToString());
            pdf.Append($"xref\n0 {objetos.Length + 1}\n0000000000 65535 f \n");
            foreach (var p in posicoes)
                pdf.Append(p.ToString("0000000000")).Append(" 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objetos.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return latin.GetBytes(pdf.ToString());
        }
    }
}
