/*
 * Uploads stock counts recorded on the device to a remote HTTP/JSON server, after refreshing
 * device settings and registering this device as an authorized tablet. Four generic helpers wrap
 * HttpClient for GET, POST, PATCH and DELETE and use Newtonsoft.Json for serialization.
 * SincronizarContagemEstoque calls them in a fixed order: load local config, find a reachable base
 * URL, read server time, copy server settings into config and Global, check the minimum version,
 * register or refresh the tablet, then push each local count. Each count is deleted locally once
 * it has been sent. The _sincronizando flag blocks overlapping runs, and _timeout, taken from
 * config during a sync, applies to every later request on the instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;

namespace GardaRen.Core.Services
{
    /// <summary>
    /// Holds the in-progress flag and current timeout as instance state, so the overlap guard and
    /// the configured timeout only apply to calls on the same instance.
    /// </summary>
    public class FetchDataServiceContagemEstoque : IFetchDataService
    {
        /// <summary>
        /// Collects one newline-terminated message per product that could not be sent or adjusted;
        /// it is reset at the start of each sync and returned as its result, so empty means no
        /// per-item failure was recorded.
        /// </summary>
        private string _erros;
        /// <summary>
        /// True while a stock-count sync runs. It is set after the guard check and cleared in
        /// finally, so an exception still releases it.
        /// </summary>
        private bool _sincronizando;
        /// <summary>
        /// Request timeout in seconds, multiplied by 1000 and passed as milliseconds to each
        /// HttpClient created here. It stays 120 s until a sync copies TimeoutSincronizacao into
        /// it, and that value then persists for later helper calls.
        /// </summary>
        private int _timeout = 120;

        /// <summary>
        /// The version given here is used both in the minimum-version check and as the version
        /// reported on the server's tablet record.
        /// </summary>
        public FetchDataServiceContagemEstoque(string versaoSoftware)
        {
            VersaoSoftware = versaoSoftware;
        }

        /// <summary>
        /// Exposes the guard flag itself; setting it to true from outside makes
        /// SincronizarContagemEstoque return its "already running" message immediately.
        /// </summary>
        public bool Sincronizando
        {
            get { return _sincronizando; }
            set { _sincronizando = value; }
        }

        public string VersaoSoftware { get; set; }

        /// <summary>
        /// GETs the URL and deserializes the body as a JSON list of T without checking the status
        /// code, so an error body goes straight to the deserializer. A body that is not a JSON
        /// array makes JsonConvert throw, and a literal null body yields null. Unlike the write
        /// helpers, it lets exceptions reach the caller, and the sync relies on this to fall back
        /// to the secondary address.
        /// </summary>
        public async Task<List<T>> FetchData<T>(string url)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    // A new HttpClient is built per call, so the timeout reflects _timeout at call
                    // time: TimeoutSincronizacao = 30 gives 30 * 1000 = 30000 ms.
                    httpClient.Timeout = TimeSpan.FromMilliseconds((_timeout * 1000));
                    using (var response = await httpClient.GetAsync(url))
                    {
                        string apiResponse = await response.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<List<T>>(apiResponse);
                    }
                }
            }
            catch (Exception)
            {
                // Rethrown unchanged so callers see the original exception and stack trace.
                throw;
            }
        }

        /// <summary>
        /// POSTs dados as JSON and returns the rows the server sends back, deserialized as a list
        /// of X. Any failure (network error, timeout, non-success status or unparsable body) ends
        /// as an empty list, not an exception, so callers treat Count == 0 as "not inserted".
        /// </summary>
        public async Task<List<X>> InsertData<T, X>(T dados, string url)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    // Uses the standard HTTP Prefer header to ask the server to echo the written
                    // rows in the body; the sync's Count > 0 checks depend on those echoed rows.
                    httpClient.DefaultRequestHeaders.Add("Prefer", "return=representation");
                    httpClient.Timeout = TimeSpan.FromMilliseconds((_timeout * 1000));
                    var content = new StringContent(JsonConvert.SerializeObject(dados), Encoding.UTF8, "application/json");
                    using (var response = await httpClient.PostAsync(url, content))
                    {
                        string apiResponse = await response.Content.ReadAsStringAsync();
                        // Placed after reading the body but before parsing it, so a 4xx/5xx
                        // response throws here and the catch blocks turn it into an empty list.
                        response.EnsureSuccessStatusCode();
                        var dadosRetorno = JsonConvert.DeserializeObject<List<X>>(apiResponse);
                        // A "null" body and an empty array both collapse to an empty list, so
                        // callers never receive null.
                        if (dadosRetorno != null && dadosRetorno.Count > 0)
                        {
                            return dadosRetorno;
                        }
                        else
                        {
                            return new List<X>();
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    using (var errorResponse = (System.Net.HttpWebResponse)ex.Response)
                    {
                        using (var reader = new System.IO.StreamReader(errorResponse.GetResponseStream()))
                        {
                            string error = reader.ReadToEnd();
                        }
                    }
                }
                return new List<X>();
            }
            catch (Exception)
            {
                // Anything else also yields an empty list, including HttpRequestException from
                // EnsureSuccessStatusCode and the TaskCanceledException HttpClient raises on
                // timeout.
                return new List<X>();
            }
        }

        /// <summary>
        /// Same contract as InsertData but sends PATCH; the URL's query string selects the rows to
        /// change. It returns the updated rows, or an empty list on any failure, including when the
        /// filter matches nothing and the server echoes an empty array.
        /// </summary>
        public async Task<List<X>> UpdateData<T, X>(T dados, string url)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Add("Prefer","return=representation");
                    httpClient.Timeout = TimeSpan.FromMilliseconds((_timeout * 1000));
                    var content = new StringContent(JsonConvert.SerializeObject(dados), Encoding.UTF8, "application/json");
                    // A malformed URL throws UriFormatException here, which the general catch
                    // turns into an empty list.
                    var uri = new Uri(url);
                    using (var response = await httpClient.PatchAsync(uri, content))
                    {
                        string apiResponse = await response.Content.ReadAsStringAsync();
                        response.EnsureSuccessStatusCode();
                        var dadosRetorno = JsonConvert.DeserializeObject<List<X>>(apiResponse);
                        if (dadosRetorno != null && dadosRetorno.Count > 0)
                        {
                            return dadosRetorno;
                        }
                        else
                        {
                            return new List<X>();
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    using (var errorResponse = (System.Net.HttpWebResponse)ex.Response)
                    {
                        using (var reader = new System.IO.StreamReader(errorResponse.GetResponseStream()))
                        {
                            string error = reader.ReadToEnd();
                        }
                    }
                }
                return new List<X>();
            }
            catch (Exception)
            {
                return new List<X>();
            }
        }

        /// <summary>
        /// Sends DELETE to the URL, whose query string identifies the row, and reports the outcome
        /// as a bool. Every exception, including a non-success status, becomes false.
        /// </summary>
        public async Task<bool> DeleteData<T>(T dados, string url)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Add("Prefer", "return=representation");
                    httpClient.Timeout = TimeSpan.FromMilliseconds((_timeout * 1000));
                    var content = new StringContent(JsonConvert.SerializeObject(dados), Encoding.UTF8, "application/json");
                    var uri = new Uri(url);
                    using (var response = await httpClient.DeleteAsync(uri))
                    {
                        string apiResponse = await response.Content.ReadAsStringAsync();
                        response.EnsureSuccessStatusCode();

                        // EnsureSuccessStatusCode throws on any non-success status, so this line
                        // only ever returns true; false comes only from the catch blocks.
                        return response.IsSuccessStatusCode;
                    }
                }
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    using (var errorResponse = (System.Net.HttpWebResponse)ex.Response)
                    {
                        using (var reader = new System.IO.StreamReader(errorResponse.GetResponseStream()))
                        {
                            string error = reader.ReadToEnd();
                        }
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the full stock-count upload and returns a message string. On completion it holds
        /// per-product failures, or nothing. A blocked run returns fixed text (already running,
        /// outdated version, registration failure or tablet limit). A thrown exception yields
        /// troubleshooting text plus the exception message. pDialog may be null.
        /// </summary>
        public async Task<string> SincronizarContagemEstoque(IDataServiceFactory dataServiceFactory, IProgressDialog pDialog, IFileService fileService )
        {
            // Returns before the try, so the finally that clears the flag does not run and the
            // sync already in progress keeps ownership of it.
            if (_sincronizando)
                return "Já existe uma sincronização em andamento";

            try
            {
                // Reset per run so messages from an earlier sync do not leak into this result.
                _erros = string.Empty;
                _sincronizando = true;

                var itemContagemEstoqueRepository = dataServiceFactory.CreateFactory<ItemContagemEstoque>();
                var configRepository = dataServiceFactory.CreateFactory<Configuracao>();
                var produtoRepository = dataServiceFactory.CreateFactory<Produto>();

                // Local configuration is read under key 1 and supplies the address, port, timeout
                // and limits for the rest of the run. If Get returns null, the next line throws
                // and the outer catch returns the troubleshooting text.
                var config = await configRepository.Get(1);
                string prefixUrlBase = $"{config.CaminhoBase}:{config.PortaBase}/";
                // From here on every helper call uses the configured timeout instead of the 120 s
                // default.
                _timeout = config.TimeoutSincronizacao;

                if (pDialog != null)
                    pDialog.PercentComplete = 0;

                List<TabletSincronizacao> listTablets = null;
                try
                {
                    // This first request also probes connectivity. If the primary address fails
                    // for any reason, the base switches to CaminhoBaseSecundario on the same port,
                    // and every later request in this run uses it. A failure on the secondary goes
                    // to the outer catch.
                    listTablets = await FetchData<TabletSincronizacao>(string.Concat(prefixUrlBase, "tablet_autorizado"));
                }
                catch
                {
                    prefixUrlBase = $"{config.CaminhoBaseSecundario}:{config.PortaBase}/";

                    listTablets = await FetchData<TabletSincronizacao>(string.Concat(prefixUrlBase, "tablet_autorizado"));
                }


                var dt_atual = DateTime.MinValue;

                // Server time is preferred over the device clock and is compared later with the
                // tablet row's last-change time. A null or empty response falls back to
                // DateTime.Now.
                var datahora = await FetchData<DataHora>(string.Concat(prefixUrlBase, "data_hora"));
                if (datahora?.FirstOrDefault() == null)

                    dt_atual = DateTime.Now;
                else
                    dt_atual = datahora.FirstOrDefault().dh_atual;

                // atualiza empresa

                var listaConfiguracoes = await FetchData<Configuracao>(string.Concat(prefixUrlBase, "configuracao_tablet"));
                // Only the first server row is applied (Take(1) plus break), and an empty list
                // leaves config and Global unchanged. Server values overwrite the local copy field
                // by field.
                foreach (Configuracao c in listaConfiguracoes.Take(1))
                {
                    config.CdEmpresa = c.CdEmpresa;
                    config.ControlaDadosPessoa = c.ControlaDadosPessoa;
                    config.SincronizarPedido = c.SincronizarPedido;
                    config.RelatorioZebrado = c.RelatorioZebrado;
                    config.SalvarPedidoPendente = c.SalvarPedidoPendente;
                    config.LimiteTablets = c.LimiteTablets;
                    config.PermiteLetrasProduto = c.PermiteLetrasProduto;
                    config.OrdenarComprados = c.OrdenarComprados;
                    config.TipoPedido = c.TipoPedido;
                    config.ExibeComissaoTablet = c.ExibeComissaoTablet;
                    config.NaoPermitirNegativarPedido = c.NaoPermitirNegativarPedido;
                    config.AdicaoSeparadaTablet = c.AdicaoSeparadaTablet;
                    config.VersaoMinimaTablet = c.VersaoMinimaTablet;
                    config.BloqueiaAtualizacaoMobile = c.BloqueiaAtualizacaoMobile;
                    config.TrocaTablet = c.TrocaTablet;
                    config.OrcamentoTablet = c.OrcamentoTablet;
                    config.OrdemCompraTablet = c.OrdemCompraTablet;
                    config.OrdemCompraCustoTablet = c.OrdemCompraCustoTablet;
                    config.ModuloConsulta = c.ModuloConsulta;
                    config.UtilizaImagemTablet = c.UtilizaImagemTablet;
                    config.LiberaCodigoBarras = c.LiberaCodigoBarras;
                    config.InserirEanTrib = c.InserirEanTrib;
                    // IsWeb is forced to false rather than copied, so Global.IsWeb below is false
                    // whenever this block runs.
                    config.IsWeb = false;
                    config.ConsultaMovCprTablet = c.ConsultaMovCprTablet;
                    config.HabilitarVisitasTablet = c.HabilitarVisitasTablet;
                    config.HabilitarProdutosEmPedidoTablet = c.HabilitarProdutosEmPedidoTablet;
                    config.ExibirTodosMovCprTablet = c.ExibirTodosMovCprTablet;
                    config.DeletarPedidoTablet = c.DeletarPedidoTablet;
                    config.PedidoInternoResumidoTablet = c.PedidoInternoResumidoTablet;
                    config.PedidoInternoSemItensTablet = c.PedidoInternoSemItensTablet;
                    config.DataEntregaPedAndroid = c.DataEntregaPedAndroid;
                    config.HabilitarImpNaoFiscalPedAndroid = c.HabilitarImpNaoFiscalPedAndroid;
                    config.InserirProdutoDiretoPedAndroid = c.InserirProdutoDiretoPedAndroid;
                    config.ManterLeitorBarrasAbertoPedAndroid = c.ManterLeitorBarrasAbertoPedAndroid;
                    config.ExibirImagensImpressaoPedAndroid = c.ExibirImagensImpressaoPedAndroid;
                    config.ExibirCodigoProdutoPedAndroid = c.ExibirCodigoProdutoPedAndroid;
                    config.ExibirQuantidadePedAndroid = c.ExibirQuantidadePedAndroid;
                    config.ExibirFormaPagtoPedAndroid = c.ExibirFormaPagtoPedAndroid;
                    config.ExibirCustoProdutoAndroid = c.ExibirCustoProdutoAndroid;
                    config.ExibirEanTribAndroid = c.ExibirEanTribAndroid;
                    config.ExibirCnpjPreVendas = c.ExibirCnpjPreVendas;
                    config.ExibirFretePedAndroid = c.ExibirFretePedAndroid;
                    config.EnviaEmailSes = c.EnviaEmailSes;
                    config.ExibirClientesSemVendedor = c.ExibirClientesSemVendedor;
                    config.ContEstoqueTablet = c.ContEstoqueTablet;
                    config.VisitasNaoObrigarGps = c.VisitasNaoObrigarGps;
                    config.SemVeiculoOs = c.SemVeiculoOs;
                    config.BuscarVeiculoOs = c.BuscarVeiculoOs;
                    config.ImagemOrdemServico = c.ImagemOrdemServico;
                    config.AplicarIndiceCondicaoPedido = c.AplicarIndiceCondicaoPedido;
                    config.ProdutoSugeridoAndroid = c.ProdutoSugeridoAndroid;
                    config.BILimiteSugestao = c.BILimiteSugestao;
                    config.BIMesesSugestao = c.BIMesesSugestao;
                    config.BIQtDesvioPadrao = c.BIQtDesvioPadrao;
                    config.PesquisaProdutoAvancada = c.PesquisaProdutoAvancada;

                    // When the server allows both order types, the device keeps the user's choice
                    // stored in Settings. A stored "4" is replaced by PedidoExterno and reset to
                    // "0". Otherwise the server's type is imposed and written back to Settings as
                    // its integer code. A non-numeric Settings value makes Convert.ToInt32 throw,
                    // which aborts the sync via the outer catch.
                    if (config.TipoPedido == TipoPedido.AmbosPedidos)
                    {
                        if ("4".Equals(Settings.TipoPedido))
                        {
                            Global.TipoPedido = TipoPedido.PedidoExterno;
                            Settings.TipoPedido = "0";
                        }
                        else
                        {
                            Global.TipoPedido = (TipoPedido)Convert.ToInt32(Settings.TipoPedido);
                        }
                    }
                    else
                    {
                        Global.TipoPedido = config.TipoPedido;
                        Settings.TipoPedido = ((int)config.TipoPedido).ToString();
                    }

                    // Global mirrors the values just copied, mostly taken directly from c. Several
                    // names differ from their source, e.g. ExibeTroca takes TrocaTablet and
                    // ModuloContagemEstoque takes ContEstoqueTablet.
                    Global.IsWeb = config.IsWeb;
                    Global.NaoPermitirNegativarPedido = c.NaoPermitirNegativarPedido;

                    Global.ExibeComissaoTablet = c.ExibeComissaoTablet;
                    Global.ConsultaMovCprTablet = c.ConsultaMovCprTablet;
                    Global.HabilitarVisitasTablet = c.HabilitarVisitasTablet;
                    Global.HabilitarProdutosEmPedidoTablet = c.HabilitarProdutosEmPedidoTablet;
                    Global.ExibirTodosMovCprTablet = c.ExibirTodosMovCprTablet;
                    Global.PedidoInternoResumidoTablet = c.PedidoInternoResumidoTablet;
                    Global.PedidoInternoSemItensTablet = c.PedidoInternoSemItensTablet;
                    Global.AdicaoSeparadaTablet = c.AdicaoSeparadaTablet;
                    Global.ExibeTroca = c.TrocaTablet;
                    Global.ExibeOrcamento = c.OrcamentoTablet;
                    Global.ExibeOrdemCompra = c.OrdemCompraTablet;
                    Global.ExibeCustoOrdemCompra = c.OrdemCompraCustoTablet;
                    Global.ExibeImagem = c.UtilizaImagemTablet;
                    Global.LiberaCodigoBarras = c.LiberaCodigoBarras;
                    Global.InserirEanTrib = c.InserirEanTrib;
                    Global.ModuloConsulta = c.ModuloConsulta;
                    Global.ModuloContagemEstoque = c.ContEstoqueTablet;
                    Global.SemVeiculoOs = c.SemVeiculoOs;
                    Global.BuscarVeiculoOs = c.BuscarVeiculoOs;
                    Global.ImagemOrdemServico = c.ImagemOrdemServico;
                    Global.ExibirProdutoSugerido = c.ProdutoSugeridoAndroid;
                    break;
                }

                listaConfiguracoes = null;

                // The serial is this device's identity when matched against serial_tablet on the
                // server. It is generated once and persisted by the next Update, so a new GUID
                // makes the server see a new tablet.
                if (string.IsNullOrWhiteSpace(config.SerialTablet))
                {
                    config.SerialTablet = Guid.NewGuid().ToString();
                }

                // Saved before the version check, so refreshed settings persist even when the sync
                // stops for an outdated version.
                await configRepository.Update(config);

                var versaoMinima = VersaoSoftware;

                // A true result returns the outdated-version message before the tablet record or
                // any count is written to the server.
                if (Commons.VerificaVersaoMaior(versaoMinima, config.VersaoMinimaTablet))
                    return "Foi identificado que o sistema do tablet não está na versão mínima requerida. Atualize para realizar a sincronização.";

                // Matches this device by serial; null when the list is null or no row has this
                // serial.
                var tablet = listTablets != null ? listTablets.FirstOrDefault(f => f.serial_tablet == config.SerialTablet) : null;

                var crossDeviceInfo = CrossDeviceInfo.Current;
                var listaTabletsAtivos = listTablets.Where(w => !w.inativo);
                // An existing row is refreshed unless it is inactive and reactivating it would
                // exceed the limit. With LimiteTablets 3 and 3 active rows, an active tablet
                // passes but an inactive one is blocked. A blocked tablet then fails the insert
                // branch too, since 3 < 3 is false, and gets the limit message. An unknown tablet
                // is inserted only while the active count is below the limit.
                if (tablet != null && !(tablet.inativo && listTablets.Where(w => !w.inativo).ToList().Count >= config.LimiteTablets))
                {
                    tablet.dt_ultimo_acesso = DateTime.Now;
                    tablet.inativo = false;
                    tablet.sistema_tablet = string.Format("{0}: {1}", crossDeviceInfo.Platform.ToString(), crossDeviceInfo.Version);
                    tablet.versao_tablet = VersaoSoftware;

                    // The server's name wins when the local name is empty or the row's
                    // dh_ult_alteracao is later than dt_atual; otherwise the local name is pushed
                    // to the server.
                    if (string.IsNullOrWhiteSpace(config.NomeDispositivo) || tablet.dh_ult_alteracao > dt_atual)
                        config.NomeDispositivo = tablet.nome_interno;

                    tablet.nome_interno = config.NomeDispositivo;

                    // The PATCH result is not checked, so the sync continues and CdTablet is still
                    // taken from the fetched row.
                    await UpdateData<TabletSincronizacao, TabletSincronizacao>(tablet, string.Concat(prefixUrlBase, string.Format("tablet_autorizado?cd_tablet_autorizado=eq.{0}", tablet.cd_tablet_autorizado)));

                    config.CdTablet = tablet.cd_tablet_autorizado;

                    await configRepository.Update(config);
                }
                else if (listaTabletsAtivos.ToList().Count < config.LimiteTablets)
                {
                    // The new registration carries the serial, current device info and the local
                    // name, which may be empty.
                    var tabletInsert = new TabletNovoSincronizacao
                    {
                        cd_empresa = config.CdEmpresa,
                        dt_ultimo_acesso = DateTime.Now,
                        inativo = false,
                        modelo_tablet = crossDeviceInfo.Model,
                        sistema_tablet = string.Format("{0}: {1}", crossDeviceInfo.Platform.ToString(), crossDeviceInfo.Version),
                        serial_tablet = config.SerialTablet,
                        versao_tablet = VersaoSoftware,
                        nome_interno = config.NomeDispositivo
                    };
                    // The created row comes back only because of InsertData's Prefer header. An
                    // empty list is treated as refusal and stops the sync before any count is
                    // sent.
                    var tabletAdicionado = await InsertData<TabletNovoSincronizacao, TabletSincronizacao>(tabletInsert, string.Concat(prefixUrlBase, "tablet_autorizado"));

                    if (tabletAdicionado == null || tabletAdicionado.Count == 0)
                        return string.Format("Houve um erro ao tentar adicionar esse tablet como autorizado a sincronizar.");

                    config.CdTablet = tabletAdicionado.FirstOrDefault().cd_tablet_autorizado;

                    await configRepository.Update(config);
                }
                else
                    return string.Format("Limite de tablets permitidos atingido. Atualmente seu contrato prevê {0} tablet(s).", config.LimiteTablets);

                listTablets = null;

                // Every locally stored count is uploaded, and each one sent is deleted locally, so
                // a partly failed run leaves only unsent items for the next sync.
                List<ItemContagemEstoque> itensContagem = await itemContagemEstoqueRepository.Get<ItemContagemEstoque>();


                // Server counts are fetched once and filtered in memory per product. The list is
                // not refreshed inside the loop, so two local items with the same CdProduto both
                // see the original server rows.
                List<ContagemEstoqueRetornoSincronizacao> contagens = await FetchData<ContagemEstoqueRetornoSincronizacao>(string.Concat(prefixUrlBase, "contagem_estoque"));

                int i = 0;
                foreach(ItemContagemEstoque itemLocal in itensContagem)
                {
                    bool enviado;
                    // Server rows for the product are merged. With none, the local count is
                    // inserted. With one, the local quantity is added to it. With several, they
                    // are summed into the first and the rest are deleted: rows 5 and 3 plus local
                    // 2 put 10 on the first row, then the 3 row is deleted.
                    var todasContagensPR = contagens.Where(w => w.cd_produto == itemLocal.CdProduto).ToList();
                    if( todasContagensPR == null || todasContagensPR.Count == 0)
                    {
                        ContagemEstoqueSincronizacao contagem = new ContagemEstoqueSincronizacao
                        {
                            cd_produto = itemLocal.CdProduto,
                            quantidade = itemLocal.Quantidade,
                        };
                        // Success means the server echoed at least one row; an empty list from
                        // InsertData counts as not sent.
                        enviado = (await InsertData<ContagemEstoqueSincronizacao, ContagemEstoqueRetornoSincronizacao>(contagem, string.Concat(prefixUrlBase, "contagem_estoque"))).Count > 0;
                    }
                    else
                    {
                        if (todasContagensPR.Count == 1)
                        {
                            var contJaExistente = todasContagensPR.First();
                            ContagemEstoqueUpdateSincronizacao contagem = new ContagemEstoqueUpdateSincronizacao
                            {
                                cd_contagem_estoque = contJaExistente.cd_contagem_estoque,
                                cd_produto = contJaExistente.cd_produto,
                                quantidade = contJaExistente.quantidade+itemLocal.Quantidade
                            };
                            // PATCH filtered by the existing row's key with a cumulative quantity:
                            // server 7 plus local 4 sends 11.
                            enviado = (await UpdateData<ContagemEstoqueUpdateSincronizacao, ContagemEstoqueRetornoSincronizacao>(contagem, string.Concat(prefixUrlBase, string.Format("contagem_estoque?cd_contagem_estoque=eq.{0}", contagem.cd_contagem_estoque)))).Count > 0;
                        }else
                        {
                            var contJaExistente = todasContagensPR.First();
                            ContagemEstoqueUpdateSincronizacao contagem = new ContagemEstoqueUpdateSincronizacao
                            {
                                cd_contagem_estoque = contJaExistente.cd_contagem_estoque,
                                cd_produto = contJaExistente.cd_produto,
                                quantidade = todasContagensPR.Sum(s => s.quantidade) + itemLocal.Quantidade
                            };
                            enviado = (await UpdateData<ContagemEstoqueUpdateSincronizacao, ContagemEstoqueRetornoSincronizacao>(contagem, string.Concat(prefixUrlBase, string.Format("contagem_estoque?cd_contagem_estoque=eq.{0}", contagem.cd_contagem_estoque)))).Count > 0;
                            // Set when a duplicate row could not be deleted, which means the first
                            // row's total must be corrected.
                            bool exclusaoFalhou = false;
                            foreach (ContagemEstoqueRetornoSincronizacao aux in todasContagensPR)
                            {
                                // If the summed update failed, no rows are deleted and the item
                                // stays local for retry.
                                if (!enviado) { break; }
                                // Skips the row that now holds the sum.
                                if(contJaExistente.cd_contagem_estoque == aux.cd_contagem_estoque) { continue; }
                                if (!await DeleteData<ContagemEstoqueRetornoSincronizacao>(aux, string.Concat(prefixUrlBase, string.Format("contagem_estoque?cd_contagem_estoque=eq.{0}", aux.cd_contagem_estoque))))
                                {
                                    // A row that could not be deleted still exists, so its
                                    // quantity is taken back out to avoid counting it twice. With
                                    // rows 5 and 3 plus local 2, a failed delete of the 3 leaves
                                    // 10 - 3 = 7, and 7 + 3 still totals 10.
                                    contagem.quantidade -= aux.quantidade;
                                    exclusaoFalhou = true;
                                }
                            }
                            // The corrective PATCH runs only when a delete failed. If it also
                            // fails, the first row keeps the full sum beside the undeleted rows
                            // and the product is reported. The item is still deleted locally,
                            // because enviado reflects only the first update.
                            if (exclusaoFalhou && (await UpdateData<ContagemEstoqueUpdateSincronizacao, ContagemEstoqueRetornoSincronizacao>(contagem, string.Concat(prefixUrlBase, string.Format("contagem_estoque?cd_contagem_estoque=eq.{0}", contagem.cd_contagem_estoque)))).Count == 0)
                                _erros += string.Format("Não foi possível ajustar a contagem do produto {0}.\n", itemLocal.CdProduto);
                        }
                    }

                    // The local item is removed only after a confirmed upload; otherwise it is
                    // kept, reported, and retried on the next sync.
                    if (enviado)
                        await itemContagemEstoqueRepository.Delete(itemLocal);
                    else
                        _erros += string.Format("Não foi possível enviar a contagem do produto {0}.\n", itemLocal.CdProduto);

                    i++;

                    // Integer percent of items processed: item 1 of 3 gives 33 and item 3 of 3
                    // gives 100. The loop body runs only for a non-empty list, so Count is never
                    // zero here.
                    int percentComplete = (i * 100) / itensContagem.Count;

                    // Writes only when the value changes, so the dialog is not updated
                    // redundantly.
                    if (pDialog != null && percentComplete != pDialog.PercentComplete)
                        pDialog.PercentComplete = percentComplete;
                }

                // Empty when every item was sent and adjusted, including when there were no local
                // items.
                return _erros;
            }
            catch (Exception ex)
            {
                // Any uncaught failure, including a failed fallback to the secondary address,
                // becomes a list of likely causes followed by the exception message, so no
                // exception leaves this method.
                return string.Concat("Possíveis Causas:\n • Endereço (URL) do servidor incorreto\n • Servidor de dados inacessível\n • Tarefa do servidor parada\n • Sua conexão de Internet\n\n", ex.Message);
            }
            finally
            {
                // Runs on every exit from the try, including the version, registration and limit
                // returns, so the flag never stays set after a run.
                _sincronizando = false;
            }
        }
        /// <summary>
        /// Only the stock-count sync is supported here. This member is not async, so the exception
        /// is thrown at the call itself rather than through a returned Task.
        /// </summary>
        public Task<string> SincronizarTudo(IDataServiceFactory dataServiceFactory, IProgressDialog pDialog, IFileService fileService, bool completo, int idUnico = 0)
        {
            throw new NotImplementedException("Sincronização exclusiva completa não implementada neste módulo");
        }

        /// <summary>
        /// Throws at the call like SincronizarTudo, before touching the sync flag or the server.
        /// </summary>
        public Task<string> SincronizarMovimento(Pedido pedido, IDataServiceFactory dataServiceFactory, IFileService fileService, bool deveImprimir = true, bool emitePeloPos = false)
        {
            throw new NotImplementedException("Sincronização exclusiva de movimentos não foi implementada neste módulo");
        }

        public Task<string> SincronizarCancelamento(Pedido pedido, IDataServiceFactory dataServiceFactory, IFileService fileService)
        {
            throw new NotImplementedException("Sincronização de cancelamentos não foi implementada neste módulo");
        }

        public Task<string> SincronizarEstorno(Pedido pedido, IDataServiceFactory dataServiceFactory, IFileService fileService)
        {
            throw new NotImplementedException("Sincronização de estornos não foi implementada neste módulo");
        }
        /// <summary>
        /// Also throws immediately, without touching _sincronizando or the server.
        /// </summary>
        public Task<string> SincronizarInutilizacaoFaixa(InutilizarFaixaDTO inutilizar, IDataServiceFactory dataServiceFactory, IFileService fileService)
        {
            throw new NotImplementedException("Inutilização de faixa não foi implementada neste módulo");
        }
    }
}
