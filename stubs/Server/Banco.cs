// Stands in for the customer's back-office server: the store (one JSON file in the data folder) and the generic
// table engine behind the PostgREST-style Externo API (filters, select with embedding, order, paging, writes).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GardaRen.Stubs.Server
{
    public class Tabela
    {
        public string Nome;
        public string Chave;
        public string Numero;
        public string Carimbo;
        public string[] Filhos = new string[0];
        public bool ExclusaoLogica;
    }

    public class Visao
    {
        public string Nome;
        public string Base;
        public Dictionary<string, string> Renomes = new Dictionary<string, string>();
        public Action<Banco, JsonObject, JsonObject> Completa;
    }

    public class ErroServidor : Exception
    {
        public int Status;
        public ErroServidor(int status, string mensagem) : base(mensagem) { Status = status; }
    }

    public class Banco
    {
        public readonly object Trava = new object();
        public readonly Dictionary<string, Tabela> Esquema = new Dictionary<string, Tabela>();
        public readonly Dictionary<string, Visao> Visoes = new Dictionary<string, Visao>();
        private readonly Dictionary<string, List<JsonObject>> _linhas = new Dictionary<string, List<JsonObject>>();
        private readonly Dictionary<string, long> _sequencias = new Dictionary<string, long>();
        private readonly string _arquivo;

        public static readonly Dictionary<string, string> PessoaVisao = Mapa("cd_pessoa:CdPessoaExterno,nome:Nome,n_fantasia:NomeFantasia,endereco:Logradouro,numero:Numero,bairro:Bairro,complemento:Complemento,cep:Cep,cd_cidade:CdCidade,telefone:Telefone,email:Email,contato:Contato,cpf:Cpf,cnpj:Cnpj,inscricao_e:InscricaoEstadual,tipo:TipoPessoa,cat_empresa:CategoriaEmpresa,cd_grupo_pessoa:CdGrupoPessoa,cd_vendedor:CdVendedor,dt_cadastro:DataCadastro,cd_regiao:CdRegiao");

        public Banco(string pasta)
        {
            Directory.CreateDirectory(pasta);
            _arquivo = Path.Combine(pasta, "banco.json");
            DefinirEsquema();
            if (File.Exists(_arquivo))
            {
                var raiz = JsonNode.Parse(File.ReadAllText(_arquivo)).AsObject();
                foreach (var t in raiz["tabelas"].AsObject())
                {
                    var arr = t.Value.AsArray();
                    var lista = arr.Select(n => n.AsObject()).ToList();
                    arr.Clear();
                    _linhas[t.Key] = lista;
                }
                foreach (var s in raiz["sequencias"].AsObject())
                    _sequencias[s.Key] = s.Value.GetValue<long>();
            }
        }

        public bool Vazio => _linhas.Values.All(l => l.Count == 0);

        private static Dictionary<string, string> Mapa(string texto)
        {
            return texto.Split(',').Select(p => p.Split(':')).ToDictionary(p => p[0], p => p[1]);
        }

        private void T(string nome, string chave, string numero = null, string carimbo = null, bool exclusao = false, params string[] filhos)
        {
            Esquema[nome] = new Tabela { Nome = nome, Chave = chave, Numero = numero, Carimbo = carimbo, ExclusaoLogica = exclusao, Filhos = filhos };
        }

        private void V(string nome, string baseTabela, string renomes = null, Action<Banco, JsonObject, JsonObject> completa = null)
        {
            Visoes[nome] = new Visao { Nome = nome, Base = baseTabela, Renomes = renomes == null ? new Dictionary<string, string>() : Mapa(renomes), Completa = completa };
        }

        private void DefinirEsquema()
        {
            // Tables the app writes (snake_case, keys and numbers assigned here).
            T("tablet_autorizado", "cd_tablet_autorizado", carimbo: "dh_ult_alteracao");
            T("pessoa", "cd_pessoa", carimbo: "DhAlteracao");
            T("veiculo", "cd_veiculo", carimbo: "DhAlteracao");
            T("visita", "cd_visita", carimbo: "DhAlteracao");
            T("pedido", "cd_pedido", "nr_pedido", "dh_alteracao_servidor", true, "itens_pedido");
            T("itens_pedido", "cd_itens_pedido", carimbo: "dh_alteracao_servidor", exclusao: true);
            T("itens_pedido_acompanhamento", "cd_itens_pedido_acompanhamento");
            T("orcamento", "cd_orcamento", "nr_orcamento", filhos: "itens_orc");
            T("itens_orc", "cd_itens_orc");
            T("ordem_de_compra", "cd_ordem_de_compra", "nr_ordem_de_compra", filhos: "itens_oc");
            T("itens_oc", "cd_itens_oc");
            T("os", "cd_os", "nr_os", exclusao: true, filhos: new[] { "itens_os", "itens_os_servicos", "imagem_os" });
            T("itens_os", "cd_itens_os", exclusao: true);
            T("itens_os_servicos", "cd_itens_os_servicos");
            T("imagem_os", "cd_imagem_os");
            T("contagem_estoque", "cd_contagem_estoque");
            T("fornec_prod", "cd_fornec_prod", carimbo: "dh_ult_alteracao");
            T("condicao", "cd_condicao", carimbo: "DhAlteracao");
            T("forma_pagto", "cd_forma_pagto", carimbo: "DhAlteracao");
            T("comandas", "cd_comanda", carimbo: "DhAlteracao");
            // Catalogue kept by the back office (PascalCase columns, as the app's models).
            T("empresa", "CdEmpresa", carimbo: "DhAlteracao");
            T("configuracao", "CdConfiguracao", carimbo: "DhAlteracao");
            T("horario_funcionamento", "CdHorarioFuncionamento", carimbo: "DhAlteracao");
            T("produto", "CdProdutoExterno", carimbo: "DhAlteracao");
            T("imagem_produto", "CdImagemProduto", carimbo: "DhAlteracao");
            T("funcionario", "CdFuncionario", carimbo: "DhAlteracao");
            T("tabela_preco", "CdTabelaPreco", carimbo: "DhAlteracao");
            T("tabela_preco_produto", "CdTabelaPrecoProduto", carimbo: "DhAlteracao");
            T("acompanhamento", "CdAcompanhamento", carimbo: "DhAlteracao");
            T("modo_preparo", "CdModoPreparo", carimbo: "DhAlteracao");
            T("email", "CdEmail", carimbo: "DhAlteracao");
            T("cidade", "CdCidade", carimbo: "DhAlteracao");
            T("grupo_pessoa", "CdGrupoPessoaExterno", carimbo: "DhAlteracao");
            T("ambiente", "CdAmbienteExterno", carimbo: "DhAlteracao");
            T("copos", "CdCopos", carimbo: "DhAlteracao");
            T("situacao_os", "CdSituacaoOrdemServico", carimbo: "DhAlteracao");
            T("mov_comissao", "CdMovComissao", carimbo: "DhAlteracao");
            T("mov_cpr", "CdMovCpr", carimbo: "DhAlteracao");
            T("tipo_movimento", "CdTipoMovimento", carimbo: "DhAlteracao");
            T("empresa_inscricoes", "CdEmpresaInscricoesExterno", carimbo: "DhAlteracao");
            // Web back office: fiscal movements and voided ranges; POS terminal cloud.
            T("movimento", "CdMovimento", carimbo: "DhAlteracao");
            T("inutilizacao", "CdInutilizacao");
            T("pos_terminal", "SerialPos");
            T("pos_cobranca", "CdCobranca", carimbo: "DhAlteracao");

            foreach (var nome in new[] { "empresa", "configuracao", "horario_funcionamento", "produto", "imagem_produto", "funcionario", "tabela_preco", "tabela_preco_produto", "acompanhamento", "modo_preparo", "email", "cidade", "grupo_pessoa", "ambiente", "copos", "situacao_os", "mov_comissao", "mov_cpr" })
                V(nome + "_tablet", nome);
            V("condicao_tablet", "condicao", "cd_condicao:CdCondicaoPagamentoExterno");
            V("forma_pagto_tablet", "forma_pagto", "cd_forma_pagto:CdFormaPagtoExterno");
            V("comanda_tablet", "comandas", "cd_comanda:CdComanda,nr_comanda:NrComanda");
            V("pessoa_tablet", "pessoa", string.Join(",", PessoaVisao.Select(p => p.Key + ":" + p.Value)));
            V("veiculo_tablet", "veiculo", "cd_veiculo:CdVeiculoExterno,ano:AnoFabricacao,ano_modelo:AnoModelo,cd_pessoa:CdPessoaExterno,modelo:Modelo,placa:Placa,cor:Cor,frota:Frota,km:Km,usuario:Usuario,chassi:Chassi,combustivel:Combustivel,motor:Motor,observacao:Observacao");
            V("visita_tablet", "visita", "cd_visita:CdVisitaExterno,endereco:Logradouro,numero:Numero,bairro:Bairro,contato:Contato,cep:Cep,telefone:Telefone,cd_cidade:CdCidade,complemento:Complemento,observacao:Observacao,observacao_pre_visita:ObservacaoPreVisita,situacao:Situacao,cd_pessoa:CdPessoa,cd_funcionario:CdFuncionario,latitude:Latitude,longitude:Longitude,data_programada:DataHoraProgramada,data_visita:DataHoraVisita",
                (b, origem, destino) => destino["NomePessoa"] = Copia(b.Buscar("pessoa", "cd_pessoa", origem["cd_pessoa"])?["nome"]));
        }

        // ---- values ----

        public static string Agora() => DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);

        public static JsonNode Copia(JsonNode n) => n == null ? null : JsonNode.Parse(n.ToJsonString());

        public static string Texto(JsonNode n)
        {
            if (n == null)
                return null;
            var tipo = n.GetValueKind();
            if (tipo == JsonValueKind.Null)
                return null;
            return tipo == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString();
        }

        private static readonly Regex _data = new Regex(@"^\d{4}-\d\d-\d\d");
        private static readonly Regex _dataComFuso = new Regex(@"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d(\.\d+)?(Z|[+-]\d\d:\d\d)$");

        public static int? Compara(string a, string b)
        {
            if (a == null || b == null)
                return null;
            // PostgreSQL compares values by the column's declared type. Here the type is guessed
            // from the two texts instead. For example, text values "10" and "9" order as numbers
            // (9 before 10), and two strings that both begin with a yyyy-mm-dd date compare as
            // dates, where a text column would compare them character by character.
            if (decimal.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out var x) && decimal.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
                return x.CompareTo(y);
            if (_data.IsMatch(a) && _data.IsMatch(b) && DateTime.TryParse(a, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d1) && DateTime.TryParse(b, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d2))
                return d1.CompareTo(d2);
            if (bool.TryParse(a, out var p) && bool.TryParse(b, out var q))
                return p.CompareTo(q);
            return string.CompareOrdinal(a, b);
        }

        // Dates sent with an offset become server-local naive time, as the stamps and the filters are.
        private static void Normaliza(JsonObject linha)
        {
            foreach (var p in linha.ToList())
            {
                if (p.Value is JsonValue v && v.GetValueKind() == JsonValueKind.String && _dataComFuso.IsMatch(v.GetValue<string>())
                    && DateTime.TryParse(v.GetValue<string>(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
                    linha[p.Key] = d.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
            }
        }

        // ---- store ----

        public List<JsonObject> Base(string tabela)
        {
            if (!_linhas.TryGetValue(tabela, out var lista))
                _linhas[tabela] = lista = new List<JsonObject>();
            return lista;
        }

        public JsonObject Buscar(string tabela, string coluna, JsonNode valor)
        {
            var v = Texto(valor);
            return v == null ? null : Base(tabela).FirstOrDefault(l => Compara(Texto(l[coluna]), v) == 0);
        }

        public long Proximo(string sequencia)
        {
            _sequencias.TryGetValue(sequencia, out var n);
            _sequencias[sequencia] = ++n;
            return n;
        }

        public void Acerta(string sequencia, long valor)
        {
            _sequencias.TryGetValue(sequencia, out var n);
            if (valor > n)
                _sequencias[sequencia] = valor;
        }

        public void Salvar()
        {
            using (var ms = new MemoryStream())
            {
                using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                {
                    w.WriteStartObject();
                    w.WriteStartObject("tabelas");
                    foreach (var t in _linhas)
                    {
                        w.WriteStartArray(t.Key);
                        foreach (var l in t.Value)
                            l.WriteTo(w);
                        w.WriteEndArray();
                    }
                    w.WriteEndObject();
                    w.WriteStartObject("sequencias");
                    foreach (var s in _sequencias)
                        w.WriteNumber(s.Key, s.Value);
                    w.WriteEndObject();
                    w.WriteEndObject();
                }
                File.WriteAllBytes(_arquivo + ".tmp", ms.ToArray());
                File.Move(_arquivo + ".tmp", _arquivo, true);
            }
        }

        // ---- reading: base tables, views and computed resources ----

        public bool Existe(string recurso) => Esquema.ContainsKey(recurso) || Visoes.ContainsKey(recurso) || recurso == "data_hora" || recurso == "relatorio_pedido_tablet";

        private static bool Excluida(Tabela t, JsonObject l) => t.ExclusaoLogica && Texto(l["exclusao_tablet"]) == "true";

        public List<JsonObject> Linhas(string recurso)
        {
            if (recurso == "data_hora")
                return new List<JsonObject> { new JsonObject { ["dh_atual"] = Agora() } };
            if (recurso == "relatorio_pedido_tablet")
                return Relatorio();
            if (Visoes.TryGetValue(recurso, out var visao))
            {
                var t = Esquema[visao.Base];
                return Base(visao.Base).Where(l => !Excluida(t, l)).Select(l =>
                {
                    var r = new JsonObject();
                    foreach (var p in l)
                        r[visao.Renomes.TryGetValue(p.Key, out var novo) ? novo : p.Key] = Copia(p.Value);
                    visao.Completa?.Invoke(this, l, r);
                    return r;
                }).ToList();
            }
            if (!Esquema.TryGetValue(recurso, out var tabela))
                throw new ErroServidor(404, $"relation \"{recurso}\" does not exist");
            return Base(recurso).Where(l => !Excluida(tabela, l)).Select(l => (JsonObject)Copia(l)).ToList();
        }

        private List<JsonObject> Relatorio()
        {
            var lista = new List<JsonObject>();
            var pedidos = Base("pedido").Where(p => Texto(p["exclusao_tablet"]) != "true").ToDictionary(p => Texto(p["cd_pedido"]));
            foreach (var i in Base("itens_pedido").Where(i => Texto(i["exclusao_tablet"]) != "true"))
            {
                if (!pedidos.TryGetValue(Texto(i["cd_pedido"]) ?? "", out var p))
                    continue;
                var pessoa = Buscar("pessoa", "cd_pessoa", p["cd_pessoa"]);
                var produto = Buscar("produto", "CdProdutoExterno", i["cd_produto"]);
                var func = Buscar("funcionario", "CdFuncionario", p["cd_funcionario"]);
                var cond = Buscar("condicao", "cd_condicao", p["cd_condicao"]);
                var dh = new[] { Texto(p["dh_alteracao_servidor"]), Texto(i["dh_alteracao_servidor"]) }.Where(x => x != null).OrderBy(x => x).LastOrDefault();
                lista.Add(new JsonObject
                {
                    ["CdRelatorioProdutoPedido"] = Copia(i["cd_itens_pedido"]),
                    ["CdPedido"] = Copia(p["cd_pedido"]),
                    ["NumeroPedido"] = Copia(p["nr_pedido"]),
                    ["DataMovimento"] = Copia(p["dt_emissao"]),
                    ["CdPessoa"] = Copia(p["cd_pessoa"]),
                    ["CdFuncionario"] = Copia(p["cd_funcionario"]),
                    ["CdCondicaoPagamento"] = Copia(p["cd_condicao"]),
                    ["CdProduto"] = Copia(i["cd_produto"]),
                    ["Quantidade"] = Copia(i["quantidade"]),
                    ["PrUnitario"] = Copia(i["pr_unitario"]),
                    ["VlDesconto"] = Copia(i["vl_desconto"]),
                    ["VlPedido"] = Copia(p["vl_pedido"]),
                    ["Nome"] = Copia(pessoa?["nome"]),
                    ["NomeFantasia"] = Copia(pessoa?["n_fantasia"]),
                    ["Codigo"] = Copia(produto?["Codigo"]),
                    ["Descricao"] = Copia(produto?["Descricao"]),
                    ["NomeFuncionario"] = Copia(func?["Nome"]),
                    ["DescricaoCondicao"] = Copia(cond?["Descricao"]),
                    ["DhAlteracao"] = dh
                });
            }
            return lista;
        }

        // ---- query grammar ----

        public static bool Atende(JsonObject linha, string coluna, string filtro)
        {
            // PostgREST answers 400 for a filter on a column the table lacks. Here a missing
            // column just reads as null, so eq, gt and the like drop the row, and is.null keeps
            // it.
            var valor = Texto(linha[coluna]);
            var ponto = filtro.IndexOf('.');
            var op = ponto < 0 ? filtro : filtro.Substring(0, ponto);
            var arg = ponto < 0 ? "" : filtro.Substring(ponto + 1);
            // PostgREST turns not.op into SQL NOT, under which a null column matches neither op
            // nor not.op. Here not simply negates the result, so a row whose column is null or
            // absent passes not.eq, not.gt, not.in and the like.
            if (op == "not")
                return !Atende(linha, coluna, arg);
            switch (op)
            {
                case "eq": return Compara(valor, arg) == 0;
                case "neq": return Compara(valor, arg) is int c0 && c0 != 0;
                case "gt": return Compara(valor, arg) > 0;
                case "gte": return Compara(valor, arg) >= 0;
                case "lt": return Compara(valor, arg) < 0;
                case "lte": return Compara(valor, arg) <= 0;
                // PostgREST's is takes a fixed word such as null, true or false. Here any other
                // argument falls back to an eq-style comparison, so is.5 matches a value of 5.
                case "is": return arg == "null" ? valor == null : Compara(valor, arg) == 0;
                case "in":
                // PostgREST has no notin operator and spells this not.in. This stub accepts both
                // spellings.
                case "notin":
                    // PostgREST keeps a comma that sits inside a double-quoted in value. Here the
                    // list is split on every comma before the quotes are trimmed, so in.("a,b") is
                    // read as the two values a and b.
                    var lista = arg.Trim('(', ')').Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim().Trim('"'));
                    var dentro = lista.Any(x => Compara(valor, x) == 0);
                    return op == "in" ? dentro : !dentro;
            }
            // Operators PostgREST also accepts, such as like, ilike, cs or fts, end here as this
            // 400.
            throw new ErroServidor(400, $"operador desconhecido: {op}");
        }

        public static List<JsonObject> Filtra(IEnumerable<JsonObject> linhas, IEnumerable<KeyValuePair<string, string>> filtros)
        {
            var f = filtros.ToList();
            return linhas.Where(l => f.All(x => Atende(l, x.Key, x.Value))).ToList();
        }

        private static List<string> Divide(string select)
        {
            var partes = new List<string>();
            var nivel = 0;
            var atual = new StringBuilder();
            foreach (var c in select)
            {
                if (c == ',' && nivel == 0)
                {
                    partes.Add(atual.ToString().Trim());
                    atual.Clear();
                    continue;
                }
                if (c == '(') nivel++;
                if (c == ')') nivel--;
                atual.Append(c);
            }
            partes.Add(atual.ToString().Trim());
            return partes.Where(p => p.Length > 0).ToList();
        }

        private JsonObject Projeta(string recurso, JsonObject linha, string select)
        {
            if (string.IsNullOrWhiteSpace(select))
                return linha;
            var r = new JsonObject();
            foreach (var parte in Divide(select))
            {
                var abre = parte.IndexOf('(');
                if (parte == "*")
                {
                    foreach (var p in linha.ToList())
                    {
                        linha.Remove(p.Key);
                        r[p.Key] = p.Value;
                    }
                }
                else if (abre > 0)
                {
                    var filho = parte.Substring(0, abre).Trim();
                    var interno = parte.Substring(abre + 1, parte.LastIndexOf(')') - abre - 1);
                    // PostgREST finds embeddable resources through foreign keys. Here only tables
                    // listed in the parent's Filhos can be embedded, and child rows are matched
                    // when they carry the parent's key column under the same name.
                    if (!Esquema.TryGetValue(recurso, out var pai) || !pai.Filhos.Contains(filho))
                        throw new ErroServidor(400, $"Could not find a relationship between {recurso} and {filho}");
                    var chave = Texto(r[pai.Chave] ?? linha[pai.Chave]);
                    var filhos = new JsonArray();
                    foreach (var f in Linhas(filho).Where(f => Compara(Texto(f[pai.Chave]), chave) == 0))
                        filhos.Add(Projeta(filho, f, interno));
                    r[filho] = filhos;
                }
                else
                {
                    // PostgREST names the output field after the alias in alias:column. Here the
                    // text after the last colon names it, so the alias is lost (nome_cli:nome
                    // gives nome). A column the row lacks comes back as null, where PostgREST
                    // answers 400.
                    var nome = parte.Split(':').Last().Trim();
                    r[nome] = linha.TryGetPropertyValue(nome, out var v) ? Copia(v) : null;
                }
            }
            return r;
        }

        public JsonArray Consultar(string recurso, IEnumerable<KeyValuePair<string, string>> parametros)
        {
            var reservados = new[] { "select", "order", "limit", "offset" };
            var p = parametros.ToList();
            string Param(string nome) => p.Where(x => x.Key == nome).Select(x => x.Value).FirstOrDefault();
            // A key such as itens_pedido.cd_produto, which PostgREST applies to the embedded rows,
            // is taken here as a top-level column name. No row has that column, so it reads as
            // null on every row.
            var linhas = Filtra(Linhas(recurso), p.Where(x => !reservados.Contains(x.Key)));
            var ordem = Param("order");
            if (!string.IsNullOrEmpty(ordem))
            {
                foreach (var o in ordem.Split(',').Reverse())
                {
                    var partes = o.Trim().Split('.');
                    var col = partes[0];
                    // The nullsfirst and nullslast modifiers that PostgREST honours are ignored
                    // here. Nulls sort last ascending and first descending, as PostgreSQL does by
                    // default. Ordering by an unknown column treats every value as null here,
                    // instead of PostgREST's 400.
                    var desc = partes.Contains("desc");
                    var cmp = Comparer<JsonObject>.Create((a, b) => Compara(Texto(a[col]), Texto(b[col])) ?? (a[col] == null ? (b[col] == null ? 0 : 1) : -1));
                    linhas = (desc ? linhas.OrderByDescending(l => l, cmp) : linhas.OrderBy(l => l, cmp)).ToList();
                }
            }
            IEnumerable<JsonObject> pagina = linhas;
            if (int.TryParse(Param("offset"), out var offset))
                pagina = pagina.Skip(offset);
            if (int.TryParse(Param("limit"), out var limit))
                pagina = pagina.Take(limit);
            var select = Param("select");
            var r = new JsonArray();
            foreach (var l in pagina.ToList())
                r.Add(Projeta(recurso, l, select == "*" ? null : select));
            return r;
        }

        // ---- writing ----

        private Tabela TabelaEscrita(string recurso)
        {
            if (Esquema.TryGetValue(recurso, out var t))
                return t;
            throw new ErroServidor(405, $"cannot write to \"{recurso}\"");
        }

        public JsonObject Inserir(string recurso, JsonObject linha)
        {
            var t = TabelaEscrita(recurso);
            Normaliza(linha);
            if (recurso == "tablet_autorizado" && Texto(linha["inativo"]) != "true")
                VerificaLimite(Texto(linha["cd_empresa"]), null);
            var chave = Texto(linha[t.Chave]);
            if (chave == null || chave == "0")
                linha[t.Chave] = Proximo(recurso);
            else if (Buscar(recurso, t.Chave, linha[t.Chave]) != null)
                throw new ErroServidor(409, $"duplicate key value violates unique constraint \"{recurso}_pkey\"");
            else if (long.TryParse(chave, out var n))
                Acerta(recurso, n);
            if (t.Numero != null)
            {
                var nr = Texto(linha[t.Numero]);
                if (nr == null || nr == "0")
                    linha[t.Numero] = Proximo(recurso + "." + t.Numero);
                else if (long.TryParse(nr, out var n2))
                    Acerta(recurso + "." + t.Numero, n2);
            }
            var agora = Agora();
            if (t.Carimbo != null && !DoTablet(recurso, linha))
                linha[t.Carimbo] = agora;
            // The back office keeps a person the tablet registers (the upload names no role nor sale type) as a customer,
            // with the sale type the tablet gives a new one (PessoaViewModel: TipoVenda = 3).
            if (recurso == "pessoa" && linha["Cliente"] == null)
                linha["Cliente"] = true;
            if (recurso == "pessoa" && linha["TipoVenda"] == null)
                linha["TipoVenda"] = 3;
            if (recurso == "pedido")
                linha["dt_alteracao_situacao"] = agora;
            if (recurso == "itens_pedido")
                AjustaEstoque(linha, 0m);
            Base(recurso).Add(linha);
            return linha;
        }

        public List<JsonObject> Alterar(string recurso, IEnumerable<KeyValuePair<string, string>> filtros, JsonObject dados)
        {
            var t = TabelaEscrita(recurso);
            Normaliza(dados);
            var linhas = Filtra(Base(recurso), filtros);
            var agora = Agora();
            foreach (var l in linhas)
            {
                if (recurso == "tablet_autorizado" && Texto(dados["inativo"]) == "false" && Texto(l["inativo"]) == "true")
                    VerificaLimite(Texto(l["cd_empresa"]), l);
                var situacao = Texto(l["situacao"]);
                var quantidade = QuantidadeVendida(l);
                foreach (var p in dados)
                {
                    // A PostgREST PATCH would also rewrite the key column if the body carried it.
                    // Here the key column of matched rows is left untouched.
                    if (p.Key != t.Chave)
                        l[p.Key] = Copia(p.Value);
                }
                if (t.Carimbo != null && !DoTablet(recurso, dados))
                    l[t.Carimbo] = agora;
                if (recurso == "pedido" && Texto(l["situacao"]) != situacao)
                    l["dt_alteracao_situacao"] = agora;
                if (recurso == "itens_pedido")
                    AjustaEstoque(l, quantidade);
            }
            return linhas;
        }

        // The tablet's own write of its seat records its last access; dh_ult_alteracao marks only the back office's changes.
        private static bool DoTablet(string recurso, JsonObject dados) => recurso == "tablet_autorizado" && dados["dt_ultimo_acesso"] != null;

        public int Excluir(string recurso, IEnumerable<KeyValuePair<string, string>> filtros)
        {
            TabelaEscrita(recurso);
            var linhas = Filtra(Base(recurso), filtros);
            Base(recurso).RemoveAll(l => linhas.Contains(l));
            return linhas.Count;
        }

        private static decimal QuantidadeVendida(JsonObject item)
        {
            return Texto(item["exclusao_tablet"]) == "true" || !decimal.TryParse(Texto(item["quantidade"]), NumberStyles.Float, CultureInfo.InvariantCulture, out var q) ? 0m : q;
        }

        // Stock seen by "AtualizaSaldoProdutos": an item sent (or changed, or excluded) moves the product's stock.
        private void AjustaEstoque(JsonObject item, decimal anterior)
        {
            var diferenca = QuantidadeVendida(item) - anterior;
            var produto = Buscar("produto", "CdProdutoExterno", item["cd_produto"]);
            if (produto == null || diferenca == 0m || !decimal.TryParse(Texto(produto["QuantidadeEstoque"]) ?? "0", NumberStyles.Float, CultureInfo.InvariantCulture, out var estoque))
                return;
            produto["QuantidadeEstoque"] = estoque - diferenca;
            produto["DhAlteracao"] = Agora();
        }

        // The seat limit of the contract (LimiteTablets of the company's configuration).
        public int Limite(string cdEmpresa)
        {
            var configs = Base("configuracao");
            var c = configs.FirstOrDefault(x => cdEmpresa != null && Compara(Texto(x["CdEmpresa"]), cdEmpresa) == 0) ?? configs.FirstOrDefault();
            return int.TryParse(Texto(c?["LimiteTablets"]), out var n) ? n : 0;
        }

        public void VerificaLimite(string cdEmpresa, JsonObject exceto)
        {
            var limite = Limite(cdEmpresa);
            var ativos = Base("tablet_autorizado").Count(x => x != exceto && Texto(x["inativo"]) != "true");
            if (ativos >= limite)
                throw new ErroServidor(403, $"Limite de tablets permitidos atingido. Atualmente seu contrato prevê {limite} tablet(s).");
        }

        // Response rows: null fields left out (recursively).
        public static JsonNode SemNulos(JsonNode n)
        {
            // PostgREST keeps null fields in its JSON rows unless the client asks for stripped
            // nulls. Here they are dropped, so a reader sees a missing property where the real API
            // would send null.
            if (n is JsonObject o)
            {
                foreach (var p in o.ToList())
                {
                    if (p.Value == null || p.Value.GetValueKind() == JsonValueKind.Null)
                        o.Remove(p.Key);
                    else
                        SemNulos(p.Value);
                }
            }
            else if (n is JsonArray a)
            {
                foreach (var x in a)
                    SemNulos(x);
            }
            return n;
        }
    }
}
