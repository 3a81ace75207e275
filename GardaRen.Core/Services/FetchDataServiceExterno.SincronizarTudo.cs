/*
 * Runs one full synchronisation between the device's local store and a remote REST-style server,
 * and returns a message for the user: an empty string, accumulated errors, or the reason it
 * stopped. It first finds a reachable server by trying the primary address, then the secondary
 * one. It then takes the server clock, copies the server's configuration into the local
 * Configuracao row and global flags, and registers or refreshes this device in tablet_autorizado
 * under the licence limit. Next it deletes stale data, pulls each entity group, and pushes local
 * people and orders. The pulls are incremental, asking only for rows whose DhAlteracao is later
 * than the last successful run. Shared state is the Global settings, the class fields
 * _sincronizando, _erros and _timeout, and one float progress band that each step narrows on the
 * optional progress dialog.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using Plugin.DeviceInfo.Abstractions;
using System.Net.Sockets;
using System.Linq;
using System.Linq.Expressions;
using MvvmCross;
using Acr.UserDialogs;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using MvvmCross.Logging;
using System.Security.Cryptography.X509Certificates;
using Plugin.FilePicker;

namespace GardaRen.Core.Services
{
    public partial class FetchDataServiceExterno : IFetchDataService
    {
        /// <summary>
        /// idUnico other than 0 skips the bulk deletions and the reference-data pulls (email, city,
        /// person group, price tables, payment terms and methods), and it is passed on to the
        /// internal-order step; completo forces a full download instead of an incremental one.
        /// </summary>
        public async Task<string> SincronizarTudo(IDataServiceFactory dataServiceFactory, IProgressDialog pDialog, IFileService fileService, bool completo = false, int idUnico = 0)
        {
            // Both the global flag and the instance flag are checked, so a second call on this or
            // any other instance returns at once. This return sits outside the try, so the finally
            // block does not clear flags that belong to the run already in progress.
            if (Global.Sincronizando || _sincronizando)
                return "Já existe uma sincronização em andamento";

            // Every failure inside this block ends up in the catch below as one user-facing
            // message, and the finally block always clears the two flags, including on the early
            // returns for version, registration or tablet limit.
            try
            {
                // _erros is cleared per run because its value is returned at the end as the result
                // of a successful run.
                _erros = string.Empty;
                Global.Sincronizando = true;
                _sincronizando = true;

                // All repositories are created up front, and the same instances are shared by
                // every step below.
                var _factoryCidade = dataServiceFactory.CreateFactory<Models.Cidade>();
                var _factoryEmail = dataServiceFactory.CreateFactory<Models.Email>();
                var _factoryEmpresa = dataServiceFactory.CreateFactory<Models.Empresa>();
                var _factoryPedido = dataServiceFactory.CreateFactory<Models.Pedido>();
                var _factoryOrdemServico = dataServiceFactory.CreateFactory<Models.OrdemServico>();
                var _factoryItemPedido = dataServiceFactory.CreateFactory<Models.ItemPedido>();
                var _factoryItemOrdemServico = dataServiceFactory.CreateFactory<Models.ItemOrdemServico>();
                var _factoryItemDetalheOrdemServico = dataServiceFactory.CreateFactory<Models.ItemDetalheOrdemServico>();
                var _factoryImagemOrdemServico = dataServiceFactory.CreateFactory<Models.ImagemOrdemServico>();
                var _factoryCondicaoPagamento = dataServiceFactory.CreateFactory<Models.CondicaoPagamento>();
                var _factoryFormaPagamento = dataServiceFactory.CreateFactory<Models.FormaPagamento>();
                var _factoryConfiguracao = dataServiceFactory.CreateFactory<Models.Configuracao>();
                var _factoryPessoa = dataServiceFactory.CreateFactory<Models.Pessoa>();
                var _factoryTabelaPreco = dataServiceFactory.CreateFactory<Models.TabelaPreco>();
                var _factoryFuncionario = dataServiceFactory.CreateFactory<Models.Funcionario>();
                var _factoryComanda = dataServiceFactory.CreateFactory<Models.Comandas>();
                var _factoryVeiculo = dataServiceFactory.CreateFactory<Models.Veiculo>();
                var _factorySituacaoOrdemServico = dataServiceFactory.CreateFactory<Models.SituacaoOrdemServico>();
                var _factoryAmbiente = dataServiceFactory.CreateFactory<Models.Ambiente>();
                var _factoryGrupoPessoa = dataServiceFactory.CreateFactory<Models.GrupoPessoa>();
                var _factoryMovComissao = dataServiceFactory.CreateFactory<Models.MovComissao>();
                var _factoryMovCpr = dataServiceFactory.CreateFactory<Models.MovCpr>();
                var _factoryProduto = dataServiceFactory.CreateFactory<Models.Produto>();
                var _factoryImagemProduto = dataServiceFactory.CreateFactory<Models.ImagemProduto>();
                var _factoryItemAcompanhamento = dataServiceFactory.CreateFactory<Models.ItemAcompanhamento>();
                var _factoryAcompanhamento = dataServiceFactory.CreateFactory<Models.Acompanhamento>();
                var _factoryModoPreparo = dataServiceFactory.CreateFactory<Models.ModoPreparo>();
                var _factoryHorarioFuncionamento = dataServiceFactory.CreateFactory<Models.HorarioFuncionamento>();
                var _factoryFornecProd = dataServiceFactory.CreateFactory<Models.FornecProd>();

                // The local configuration is the single row with key 1; it supplies the server
                // address, port, timeout and last-sync timestamp, and it is saved back several
                // times during the run.
                var config = await _factoryConfiguracao.Get(1);

                var url = $"{ config.CaminhoBase }:{ config.PortaBase }/";
                // DateTime.MinValue makes the filter match every row, which turns the run into a
                // full download.
                var dhUltimaSincronizacao = completo ? DateTime.MinValue : config.DhUltimaSincronizacao;
                // Global.TipoPedido here still holds the value from before this run, because the
                // server configuration is read further down. When a stored timestamp is ahead of
                // the device clock, it is stepped back one hour at a time until it is no longer in
                // the future. For example, a stored 15:30 with the clock at 13:10 becomes 14:30,
                // then 13:30, then 12:30, where the loop stops.
                if (dhUltimaSincronizacao > DateTime.Now && Global.TipoPedido == TipoPedido.PedidoExterno)
                {
                    while (dhUltimaSincronizacao > DateTime.Now)
                    {
                        dhUltimaSincronizacao = dhUltimaSincronizacao.AddHours(-1);
                    }
                }

                // This is taken from the stored value before the completo override, so even on a
                // full download the later phone-update step still pushes people changed since the
                // real last sync.
                var dhUltimaSincronizacaoPessoa = config.DhUltimaSincronizacao;
                // The salesperson has a separate timestamp, so commission and product-report pulls
                // can be incremental per salesperson. Without a logged-in salesperson it falls
                // back to a full filter.
                DateTime dhUltimaSincronizacaoVendedor = Global.Vendedor?.DhUltimaSincronizacao ?? DateTime.MinValue;
                // The query string uses the server's filter syntax, for example
                // "?DhAlteracao=gt.<timestamp with milliseconds>", which asks for rows changed
                // strictly after the given moment.
                var sql = $"?DhAlteracao=gt.{dhUltimaSincronizacao.ToString("yyyy-MM-ddTHH:mm:ss.fff")}";
                var sqlVendedor = $"?DhAlteracao=gt.{dhUltimaSincronizacaoVendedor.ToString("yyyy-MM-ddTHH:mm:ss.fff")}";
                // percent stays 0 for the whole method, so the progress formula below reduces to
                // percentInicio + (percentAte - percentInicio) / count * i. percentInicio and
                // percentAte mark the share of the bar owned by the current step, and percentAux
                // holds that step's row count.
                var percent = 0f;
                var percentAte = 10f;
                var percentInicio = 0f;
                var percentTotal = 0f;
                var percentAux = 0f;
                // _timeout is copied before any override from Global.AuxTimeoutSinc is applied, so
                // an override saved later in this run only takes effect on the next run.
                _timeout = config.TimeoutSincronizacao;
                if (pDialog != null)
                    pDialog.PercentComplete = 0;

                // The authorised-tablet list doubles as the connectivity probe. Any exception on
                // the primary address switches url to the secondary address for the rest of the
                // run. A second failure propagates to the outer catch.
                List<TabletSincronizacao> tablets = null;
                try
                {
                    tablets = await FetchData<TabletSincronizacao>($"{url}tablet_autorizado");
                }
                catch
                {
                    url = $"{config.CaminhoBaseSecundario}:{ config.PortaBase }/";
                    tablets = await FetchData<TabletSincronizacao>($"{url}tablet_autorizado");
                }


                // The server clock, not the device clock, becomes the new last-sync timestamp at
                // the end. An empty response falls back to the device's current time.
                var dataHora = await FetchData<DataHora>($"{url}data_hora");
                var dhAtual = dataHora.FirstOrDefault()?.dh_atual ?? DateTime.Now;
                // Same hour-by-hour step-back as above, applied to the server time for
                // external-order mode.
                if (dhAtual > DateTime.Now && Global.TipoPedido == TipoPedido.PedidoExterno)
                {
                    while (dhAtual > DateTime.Now)
                    {
                        dhAtual = dhAtual.AddHours(-1);
                    }
                }

                // A last-sync timestamp later than the server's own time could never match an
                // incremental filter correctly, so the run falls back to a full download.
                if (dhUltimaSincronizacao > dhAtual)
                {
                    dhUltimaSincronizacao = DateTime.MinValue;
                    sql = $"?DhAlteracao=gt.{dhUltimaSincronizacao.ToString("yyyy-MM-ddTHH:mm:ss.fff")}";
                }

                // This filter uses the server time itself and is used only for the stock-balance
                // refreshes after orders are sent.
                var sqlHOraAtual = $"?DhAlteracao=gt.{dhAtual.ToString("yyyy-MM-ddTHH:mm:ss.fff")}";

                #region Empresa
                // Companies are upserted by CdEmpresa: a local row with that key is updated,
                // otherwise the company is inserted. With 4 companies in the 0 to 10 band, the bar
                // shows 0, 2.5, 5 and 7.5 (truncated to int). An empty list skips the loop, so no
                // division takes place.
                var empresas = await FetchData<Models.Empresa>($"{url}empresa_tablet{sql}");
                percentAux = empresas.Count;

                for (int i = 0; i < empresas.Count; i++)
                {
                    var empresa = empresas[i];

                    var item = await _factoryEmpresa.Get(empresa.CdEmpresa);

                    if (item == null)
                        await _factoryEmpresa.Insert(empresa);
                    else
                        await _factoryEmpresa.Update(empresa);

                    percentTotal = percentInicio + ((percentAte - percentInicio) / (percentAux - percent) * (i - percent));
                    if (pDialog != null && percentTotal != pDialog.PercentComplete)
                        pDialog.PercentComplete = (int)percentTotal;

                    empresa = null;
                }
                empresas = null;
                #endregion

                // Only the first server configuration row that matches is applied: any row when
                // CodigoEmpresaSincronizacao is 0 or less, otherwise the row for that company. The
                // break stops after one match. If no row matches, the local configuration and
                // globals keep their previous values.
                var configuracoes = await FetchData<Models.Configuracao>($"{url}configuracao_tablet");

                for (int i = 0; i < configuracoes.Count; i++)
                {
                    var configRet = configuracoes[i];

                    if (config.CodigoEmpresaSincronizacao <= 0 || config.CodigoEmpresaSincronizacao == configRet.CdEmpresa)
                    {
                        config.CdEmpresa = configRet.CdEmpresa;
                        config.ControlaDadosPessoa = configRet.ControlaDadosPessoa;
                        config.SincronizarPedido = configRet.SincronizarPedido;
                        config.RelatorioZebrado = configRet.RelatorioZebrado;
                        config.SalvarPedidoPendente = configRet.SalvarPedidoPendente;
                        config.LimiteTablets = configRet.LimiteTablets;
                        config.PermiteLetrasProduto = configRet.PermiteLetrasProduto;
                        config.OrdenarComprados = configRet.OrdenarComprados;

                        config.TipoPedido = configRet.TipoPedido;
                        config.ExibeComissaoTablet = configRet.ExibeComissaoTablet;
                        config.NaoPermitirNegativarPedido = configRet.NaoPermitirNegativarPedido;
                        config.AdicaoSeparadaTablet = configRet.AdicaoSeparadaTablet;
                        config.VersaoMinimaTablet = configRet.VersaoMinimaTablet;
                        config.BloqueiaAtualizacaoMobile = configRet.BloqueiaAtualizacaoMobile;
                        config.TrocaTablet = configRet.TrocaTablet;
                        config.OrcamentoTablet = configRet.OrcamentoTablet;
                        config.OrdemCompraTablet = configRet.OrdemCompraTablet;
                        config.OrdemCompraCustoTablet = configRet.OrdemCompraCustoTablet;
                        config.ModuloConsulta = configRet.ModuloConsulta;
                        config.UtilizaImagemTablet = configRet.UtilizaImagemTablet;
                        config.LiberaCodigoBarras = configRet.LiberaCodigoBarras;
                        config.InserirEanTrib = configRet.InserirEanTrib;
                        // IsWeb is forced to false on the device instead of being copied from the
                        // server row.
                        config.IsWeb = false;
                        config.ConsultaMovCprTablet = configRet.ConsultaMovCprTablet;
                        config.HabilitarVisitasTablet = configRet.HabilitarVisitasTablet;
                        config.HabilitarProdutosEmPedidoTablet = configRet.HabilitarProdutosEmPedidoTablet;
                        config.ExibirTodosMovCprTablet = configRet.ExibirTodosMovCprTablet;
                        config.DeletarPedidoTablet = configRet.DeletarPedidoTablet;
                        config.PedidoInternoResumidoTablet = configRet.PedidoInternoResumidoTablet;
                        config.PedidoInternoSemItensTablet = configRet.PedidoInternoSemItensTablet;
                        config.DataEntregaPedAndroid = configRet.DataEntregaPedAndroid;
                        config.HabilitarImpNaoFiscalPedAndroid = configRet.HabilitarImpNaoFiscalPedAndroid;
                        config.InserirProdutoDiretoPedAndroid = configRet.InserirProdutoDiretoPedAndroid;
                        config.ManterLeitorBarrasAbertoPedAndroid = configRet.ManterLeitorBarrasAbertoPedAndroid;
                        config.ExibirImagensImpressaoPedAndroid = configRet.ExibirImagensImpressaoPedAndroid;
                        config.ExibirCodigoProdutoPedAndroid = configRet.ExibirCodigoProdutoPedAndroid;
                        config.ExibirQuantidadePedAndroid = configRet.ExibirQuantidadePedAndroid;
                        config.ExibirFormaPagtoPedAndroid = configRet.ExibirFormaPagtoPedAndroid;
                        config.ExibirCustoProdutoAndroid = configRet.ExibirCustoProdutoAndroid;
                        config.ExibirEanTribAndroid = configRet.ExibirEanTribAndroid;
                        config.ExibirCnpjPreVendas = configRet.ExibirCnpjPreVendas;
                        config.ExibirFretePedAndroid = configRet.ExibirFretePedAndroid;
                        config.EnviaEmailSes = configRet.EnviaEmailSes;
                        config.ExibirClientesSemVendedor = configRet.ExibirClientesSemVendedor;
                        config.ContEstoqueTablet = configRet.ContEstoqueTablet;
                        config.VisitasNaoObrigarGps = configRet.VisitasNaoObrigarGps;
                        config.SemVeiculoOs = configRet.SemVeiculoOs;
                        config.BuscarVeiculoOs = configRet.BuscarVeiculoOs;
                        config.ImagemOrdemServico = configRet.ImagemOrdemServico;
                        config.AplicarIndiceCondicaoPedido = configRet.AplicarIndiceCondicaoPedido;
                        config.ProdutoSugeridoAndroid = configRet.ProdutoSugeridoAndroid;
                        config.BILimiteSugestao = configRet.BILimiteSugestao;
                        config.BIMesesSugestao = configRet.BIMesesSugestao;
                        config.BIQtDesvioPadrao = configRet.BIQtDesvioPadrao;
                        config.PesquisaProdutoAvancada = configRet.PesquisaProdutoAvancada;

                        // When the server allows both order types, the device's own saved choice
                        // decides. The stored value "4" is mapped to external orders and reset to
                        // "0". Any other value is parsed as the integer value of TipoPedido. When
                        // the server fixes a single type, it overrides the device and is saved as
                        // its integer text.
                        if (config.TipoPedido == TipoPedido.AmbosPedidos)
                        {
                            if ("4".Equals(Settings.TipoPedido))
                            {
                                Global.TipoPedido = TipoPedido.PedidoExterno;
                                Settings.TipoPedido = "0";
                            }
                            else
                                Global.TipoPedido = (TipoPedido)Convert.ToInt32(Settings.TipoPedido);
                        }
                        else
                        {
                            Global.TipoPedido = config.TipoPedido;
                            Settings.TipoPedido = ((int)config.TipoPedido).ToString();
                        }


                        // These globals are the in-memory copy of the flags just stored, and the
                        // rest of this method and the screens read them, for example ExibeImagem
                        // and ModuloConsulta.
                        Global.IsWeb = config.IsWeb;
                        Global.NaoPermitirNegativarPedido = configRet.NaoPermitirNegativarPedido;
                        Global.ExibeComissaoTablet = configRet.ExibeComissaoTablet;
                        Global.ConsultaMovCprTablet = configRet.ConsultaMovCprTablet;
                        Global.HabilitarVisitasTablet = configRet.HabilitarVisitasTablet;
                        Global.HabilitarProdutosEmPedidoTablet = configRet.HabilitarProdutosEmPedidoTablet;
                        Global.ExibirTodosMovCprTablet = configRet.ExibirTodosMovCprTablet;
                        Global.PedidoInternoResumidoTablet = configRet.PedidoInternoResumidoTablet;
                        Global.PedidoInternoSemItensTablet = configRet.PedidoInternoSemItensTablet;
                        Global.AdicaoSeparadaTablet = configRet.AdicaoSeparadaTablet;
                        Global.ExibeTroca = configRet.TrocaTablet;
                        Global.ExibeOrdemCompra = configRet.OrdemCompraTablet;
                        Global.ExibeOrcamento = configRet.OrcamentoTablet;
                        Global.ExibeCustoOrdemCompra = configRet.OrdemCompraCustoTablet;
                        Global.ExibeImagem = configRet.UtilizaImagemTablet;
                        Global.LiberaCodigoBarras = configRet.LiberaCodigoBarras;
                        Global.InserirEanTrib = configRet.InserirEanTrib;


                        Global.ModuloConsulta = configRet.ModuloConsulta;
                        Global.ModuloContagemEstoque = configRet.ContEstoqueTablet;
                        Global.SemVeiculoOs = configRet.SemVeiculoOs;
                        Global.BuscarVeiculoOs = configRet.BuscarVeiculoOs;
                        Global.ImagemOrdemServico = configRet.ImagemOrdemServico;
                        Global.ExibirProdutoSugerido = configRet.ProdutoSugeridoAndroid;

                        break;
                    }
                }
                configuracoes = null;


                // A device without an identity gets a random GUID once. After the update below it
                // stays the key that matches this device to its row in tablet_autorizado.
                if (string.IsNullOrWhiteSpace(config.SerialTablet))
                {
                    config.SerialTablet = Guid.NewGuid().ToString();
                }

                // Pending overrides for sync interval and timeout are applied only when both are
                // set, then cleared, so they are used exactly once.
                if (Global.AuxSegundoSinc != null && Global.AuxTimeoutSinc != null)
                {
                    config.SegundosSincronizacao = (int)Global.AuxSegundoSinc;
                    config.TimeoutSincronizacao = (int)Global.AuxTimeoutSinc;

                    Global.AuxTimeoutSinc = null;
                    Global.AuxSegundoSinc = null;
                }

                // The configuration is saved before the version check, so the server flags and
                // serial are kept even when the run stops there.
                await _factoryConfiguracao.Update(config);

                // When the check reports that the device is below VersaoMinimaTablet, the run
                // stops before any data is exchanged. The finally block still clears the flags.
                if (Commons.VerificaVersaoMaior(VersaoSoftware, config.VersaoMinimaTablet))
                    return "Foi identificado que o sistema do tablet não está na versão mínima requerida. Atualize para realizar a sincronização.";

                #region Tablets
                // Three outcomes follow. A known device is accepted when it is active, or when it
                // is inactive and the active count is below the limit, in which case it is
                // reactivated. An unknown device is registered when the active count is below the
                // limit. Otherwise the run stops. For example, with LimiteTablets 3 and 3 active
                // rows, an inactive known device is refused.
                var tablet = tablets?.FirstOrDefault(w => w.serial_tablet == config.SerialTablet);

                var deviceInfo = CrossDeviceInfo.Current;
                // This is a deferred query, counted only when the else-if branch calls ToList.
                var tabletsAutorizados = tablets.Where(w => !w.inativo);
                if (tablet != null && (!tablet.inativo || tablets.Where(w => !w.inativo).ToList().Count < config.LimiteTablets))
                {
                    // Nesta parte é atualizado o valor da coluna nome_interno com o valor que está configurado no aparelho. Usado para deixar mais fácil a visualização dos tablets na base.
                    tablet.dt_ultimo_acesso = DateTime.Now;
                    tablet.inativo = false;
                    tablet.sistema_tablet = $"{deviceInfo.Platform.ToString()}: { deviceInfo.Version }";
                    tablet.versao_tablet = VersaoSoftware;
                    // The server's name wins when the device has none or when the server row
                    // changed after the last sync. The resulting name is then written back so both
                    // sides agree.
                    if (string.IsNullOrWhiteSpace(config.NomeDispositivo) || tablet.dh_ult_alteracao > dhUltimaSincronizacao)
                        config.NomeDispositivo = tablet.nome_interno;
                    tablet.nome_interno = config.NomeDispositivo;


                    // The server row is updated by its own key, and that key is stored locally as
                    // CdTablet for later calls that send data tied to this device.
                    await UpdateData<TabletSincronizacao, TabletSincronizacao>(tablet, $"{url}tablet_autorizado?cd_tablet_autorizado=eq.{tablet.cd_tablet_autorizado}");
                    config.CdTablet = tablet.cd_tablet_autorizado;
                    await _factoryConfiguracao.Update(config);
                }
                else if (tabletsAutorizados.ToList().Count < config.LimiteTablets)
                {
                    var tabletNovo = new TabletNovoSincronizacao()
                    {
                        cd_empresa = config.CdEmpresa,
                        dt_ultimo_acesso = DateTime.Now,
                        inativo = false,
                        modelo_tablet = deviceInfo.Model,
                        serial_tablet = config.SerialTablet,
                        nome_interno = config.NomeDispositivo,
                        sistema_tablet = $"{deviceInfo.Platform.ToString()}: { deviceInfo.Version }",
                        versao_tablet = VersaoSoftware
                    };

                    // The insert response is the created row list, and its first element supplies
                    // the key for the new device. A null response stops the run with a
                    // registration error.
                    tablets = await InsertData<TabletNovoSincronizacao, TabletSincronizacao>(tabletNovo, $"{url}tablet_autorizado");
                    if (tablets == null)
                    {
                        return string.Format("Houve um erro ao tentar adicionar esse tablet como autorizado a sincronizar.");
                    }
                    config.CdTablet = tablets.FirstOrDefault().cd_tablet_autorizado;
                    await _factoryConfiguracao.Update(config);

                }
                else
                {
                    return string.Format("Limite de tablets permitidos atingido. Atualmente seu contrato prevê {0} tablet(s).", config.LimiteTablets);
                }
                #endregion

                // The list is no longer needed; the matched tablet object is still kept in tablet
                // and passed to the external-order step.
                tablets = null;

                // Stock-count-only mode: with no order type, no purchase orders and stock counting
                // enabled, only products, optional images and employees are pulled. The bar runs
                // 10 to 50 (or 95 without images), then 95, then 100, and the method returns
                // early.
                if (Global.TipoPedido == TipoPedido.Nenhum && !config.OrdemCompraTablet && config.ContEstoqueTablet)
                {
                    if (pDialog != null)
                    {
                        pDialog.PercentComplete = (int)percentAte;
                        pDialog.Title = "Sincronizando\nProduto";
                    }

                    await DeletarProdutos(url, _factoryProduto);

                    percentInicio = percentAte;
                    percentAte = Global.ExibeImagem ? 50 : 95;
                    await SincronizarProdutos(url, _factoryProduto, config, pDialog, fileService, percentInicio, percentAte, percent, sql);

                    if (Global.ExibeImagem)
                    {
                        if (pDialog != null)
                        {
                            pDialog.PercentComplete = (int)percentAte;
                            pDialog.Title = "Sincronizando\nImagens";
                        }

                        percentInicio = percentAte;
                        percentAte = 95;
                        await SincronizarImagens(url, _factoryProduto, pDialog, fileService, percentInicio, percentAte, percent, sql);
                    }

                    #region Funcionario

                    if (pDialog != null)
                    {
                        pDialog.PercentComplete = (int)percentAte;
                        pDialog.Title = "Sincronizando\nFuncionarios";
                    }

                    percentInicio = percentAte;
                    percentAte = 100;
                    await SincronizarFuncionarios(url, _factoryFuncionario, _factoryTabelaPreco, pDialog, percentInicio, percentAte, percent, sql);
                    #endregion

                    // In this mode the saved address is the primary address and port, even when
                    // url was switched to the secondary one. The server time becomes the next
                    // incremental baseline.
                    config.UltimoEnderecoSincSucesso = $"{ config.CaminhoBase }:{ config.PortaBase }";
                    config.DhUltimaSincronizacao = dhAtual;
                    await _factoryConfiguracao.Update(config);

                    var retorno = _erros;

                    return retorno;
                }

                // Opening hours are always fetched in full, with no date filter. They are split
                // against the local ids into inserts and updates, so a row already present is
                // never inserted twice.
                var horariosFunc = await FetchData<Models.HorarioFuncionamento>($"{url}horario_funcionamento_tablet");
                var idsHorBase = await _factoryHorarioFuncionamento.GetIds();

                var insertHorarioFunc = horariosFunc.Where(X => !idsHorBase.Any(z => X.CdHorarioFuncionamento == z)).ToList();
                var updateHorarioFunc = horariosFunc.Where(X => idsHorBase.Any(z => X.CdHorarioFuncionamento == z)).ToList();

                await _factoryHorarioFuncionamento.InsertAll(insertHorarioFunc);
                await _factoryHorarioFuncionamento.UpdateAll(updateHorarioFunc);


                // Product removals run in every mode, including the single-record case where
                // idUnico is nonzero.
                await DeletarProdutos(url, _factoryProduto);

                // The remaining deletions are tied to full runs. The ones that also receive the
                // order, service-order or person repository get it because they may need to check
                // or touch the rows that depend on them.
                if (idUnico == 0)
                {
                    await DeletarPessoas(url, _factoryPessoa);
                    await DeletarCondicoes(url, _factoryCondicaoPagamento);
                    await DeletarFormasPagto(url, _factoryFormaPagamento);
                    await DeletarComissoes(url, _factoryMovComissao);
                    await DeletarMovCpr(url, _factoryMovCpr);
                    await DeletarComandas(url, _factoryComanda);
                    await DeletarAmbientes(url, _factoryAmbiente, _factoryPedido);
                    await DeletarSituacaoOrdemServico(url, _factorySituacaoOrdemServico, _factoryOrdemServico);
                    await DeletarGruposPessoa(url, _factoryGrupoPessoa, _factoryPessoa);
                    await DeletarEmails(url, _factoryEmail);
                    await DeletarVeiculos(url, _factoryVeiculo);
                    await DeletarFornecedoresProdutos(url, _factoryFornecProd);
                }

                // The progress bands run 12, 19, 20, 22, 24, 26 and 28. When idUnico is nonzero
                // these steps are skipped, percentAte stays at 10, and the next band runs from 10
                // to 30.
                if (idUnico == 0)
                {
                    percentInicio = percentAte;
                    percentAte = 12;
                    await SincronizarEmail(url, sql, _factoryEmail, pDialog, percentInicio, percentAte, percent, config);

                    percentInicio = percentAte;
                    percentAte = 19;
                    await SincronizarCidade(url, sql, _factoryCidade, pDialog, percentInicio, percentAte, percent, config);

                    percentInicio = percentAte;
                    percentAte = 20;
                    await SincronizarGrupoPessoa(url, sql, _factoryGrupoPessoa, pDialog, percentInicio, percentAte, percent, config);

                    percentInicio = percentAte;
                    percentAte = 22;
                    await SincronizarTabelaPrecos(url, dataServiceFactory, pDialog, percentInicio, percentAte, percent);

                    percentInicio = percentAte;
                    percentAte = 24;
                    await SincronizarTabelaPrecoProdutos(url, dataServiceFactory, pDialog, percentInicio, percentAte, percent);

                    percentInicio = percentAte;
                    percentAte = 26;
                    await SincronizarCondicao(url, sql, _factoryCondicaoPagamento, pDialog, percentInicio, percentAte, percent, config);

                    percentInicio = percentAte;
                    percentAte = 28;
                    await SincronizarFormaPagamento(url, sql, _factoryFormaPagamento, pDialog, percentInicio, percentAte, percent, config);
                }


                // The order of these pulls matters: products come after price tables and before
                // images, and employees come after price tables, since the employee step receives
                // the price-table repository.
                percentInicio = percentAte;
                percentAte = 30;
                await SincronizarAcompanhamentosModoPreparo(url, dataServiceFactory, pDialog, percentInicio, percentAte, percent);


                percentInicio = percentAte;
                percentAte = 40;
                await SincronizarProdutos(url, _factoryProduto, config, pDialog, fileService, percentInicio, percentAte, percent, sql);

                percentInicio = percentAte;
                percentAte = 50;
                await SincronizarImagens(url, _factoryProduto, pDialog, fileService, percentInicio, percentAte, percent, sql);

                percentInicio = percentAte;
                percentAte = 52;
                await SincronizarFuncionarios(url, _factoryFuncionario, _factoryTabelaPreco, pDialog, percentInicio, percentAte, percent, sql);

                // The 52 to 60 band is set and then replaced at once by 60 to 65, so nothing
                // reports progress in that range.
                percentInicio = percentAte;
                percentAte = 60;
                // Salespeople with access type 0 see only their own commission rows, so their
                // employee code is added to the salesperson filter.
                if (Global.Vendedor?.TipoAcesso == 0)
                {
                    sqlVendedor += $"&CdFuncionario=eq.{ Global.CdVendedor }";
                }

                percentInicio = percentAte;
                percentAte = 65;
                // Commissions are pulled only for a logged-in salesperson in external-order mode,
                // outside consultation mode and when the server enables commission display.
                if (Global.CdVendedor > 0 && Global.TipoPedido == TipoPedido.PedidoExterno && !config.ModuloConsulta && config.ExibeComissaoTablet)
                {
                    await SincronizarComissao(url, sqlVendedor, _factoryMovComissao, pDialog, percentInicio, percentAte, percent, config);
                }

                percentInicio = percentAte;
                percentAte = 70;
                if (config.ConsultaMovCprTablet && Global.TipoPedido == TipoPedido.PedidoExterno && !config.ModuloConsulta)
                {
                    await SincronizarMovCpr(url, _factoryMovCpr, sql, pDialog, percentInicio, percentAte, percent, config);
                }

                // Tabs, rooms and cups belong to internal orders and are pulled in internal or
                // mixed mode. Order-status values and vehicles belong to service-order mode. Both
                // blocks share the 70 to 74 band because only one of them can run.
                if (Global.TipoPedido == TipoPedido.PedidoInterno || Global.TipoPedido == TipoPedido.AmbosPedidos)
                {
                    #region Comandas
                    percentInicio = percentAte;
                    percentAte = 72;
                    await SincronizarComandas(url, sql, _factoryComanda, pDialog, percentInicio, percentAte, percent, config);
                    #endregion

                    #region Ambientes
                    percentInicio = percentAte;
                    percentAte = 74;
                    await SincronizarAmbiente(url, sql, _factoryAmbiente, pDialog, percentInicio, percentAte, percent, config);
                    await SincronizarCopos(url, dataServiceFactory.CreateFactory<Models.Copos>());
                    #endregion
                }

                if (Global.TipoPedido == TipoPedido.OrdemServico)
                {
                    #region SituacaoOrdemServico
                    percentInicio = percentAte;
                    percentAte = 72;
                    await SincronizarSituacaoOrdemServico(url, sql, _factorySituacaoOrdemServico, pDialog, percentInicio, percentAte, percent);
                    #endregion

                    #region Veiculos
                    percentInicio = percentAte;
                    percentAte = 74;
                    await SincronizarVeiculo(url, sql, _factoryVeiculo, pDialog, percentInicio, percentAte, percent, config);
                    #endregion
                }

                #region Pessoa
                if (pDialog != null)
                {
                    pDialog.PercentComplete = (int)percentAte;
                    pDialog.Title = "Sincronizando\nPessoa";
                }

                percentInicio = percentAte;
                percentAte = 80;
                // People are matched by their server key CdPessoaExterno. Each downloaded row is
                // marked Sincronizado, so it is not pushed back by the phone-update step unless it
                // is edited locally later.
                var pessoas = await FetchData<Models.Pessoa>($"{url}pessoa_tablet{sql}");
                percentAux = pessoas.Count;
                for (int i = 0; i < pessoas.Count; i++)
                {
                    var pessoa = pessoas[i];
                    pessoa.Sincronizado = true;
                    var item = await _factoryPessoa.Get<Models.Pessoa>(w => w.CdPessoaExterno == pessoa.CdPessoaExterno);

                    // The server price-table code is replaced by the local internal key of that
                    // table. The result is 0 when the table has not been pulled.
                    if (pessoa.CdTabelaPreco > 0)
                    {
                        var _tabelaPreco = await _factoryTabelaPreco.Get<Models.TabelaPreco>(g => g.CdTabelaPreco == pessoa.CdTabelaPreco);
                        pessoa.CdTabelaPreco = _tabelaPreco?.FirstOrDefault()?.CdTabelaPrecoInterno ?? 0;
                    }

                    // Punctuation is stripped from tax ids so they are stored as digits, for
                    // example "123.456.789-01" becomes "12345678901" and "12.345.678/0001-90"
                    // becomes "12345678000190".
                    if (!string.IsNullOrWhiteSpace(pessoa.Cpf))
                        pessoa.Cpf = pessoa.Cpf.Replace(".", "").Replace("-", "");
                    if (!string.IsNullOrWhiteSpace(pessoa.Cnpj))
                        pessoa.Cnpj = pessoa.Cnpj.Replace(".", "").Replace("/", "").Replace("-", "");

                    // An existing person is overwritten only when the server change is at least as
                    // recent as the local change, and it keeps its local internal key. A newer
                    // local edit survives and is pushed in the next block.
                    if (item == null || item.Count == 0)
                        await _factoryPessoa.Insert(pessoa);
                    else if (pessoa.DhAlteracao >= item[0].DhAlteracaoInterna)
                    {
                        pessoa.CdPessoaInterno = item[0].CdPessoaInterno;
                        await _factoryPessoa.Update(pessoa);
                    }

                    percentTotal = percentInicio + ((percentAte - percentInicio) / (percentAux - percent) * (i - percent));
                    if (pDialog != null && percentTotal != pDialog.PercentComplete)
                        pDialog.PercentComplete = (int)percentTotal;
                }

                pessoas = null;
                if (pDialog != null)
                    pDialog.PercentComplete = (int)percentAte;
                #endregion

                #region Pessoa Atualiza Fone
                percentInicio = percentAte;
                percentAte = 81;

                // On a device that has never completed a sync the stored timestamp is MinValue,
                // and this push step is skipped.
                if (dhUltimaSincronizacaoPessoa > DateTime.MinValue)
                {
                    // Candidates are people edited locally since the last sync or never confirmed
                    // by the server. People without a server key are created remotely; the others
                    // are updated remotely.
                    var pessoasAtualizaFone = await _factoryPessoa.Get<Models.Pessoa>(p => p.DhAlteracaoInterna >= dhUltimaSincronizacaoPessoa || p.Sincronizado == false);

                    for (int i = 0; i < pessoasAtualizaFone.Count; i++)
                    {
                        var pessoa = pessoasAtualizaFone[i];
                        if (pessoa.CdPessoaExterno == 0)
                        {
                            await SincronizarPessoaNova(pessoa, url, _factoryPessoa);
                        }
                        else
                        {
                            await SincronizarPessoaExistente(pessoa, url, _factoryPessoa);
                        }

                        // The divisor is still percentAux, the count of the downloaded person
                        // list, not the count of this list.
                        percentTotal = percentInicio + ((percentAte - percentInicio) / (percentAux - percent) * (i - percent));
                        if (pDialog != null && percentTotal != pDialog.PercentComplete)
                            pDialog.PercentComplete = (int)percentTotal;
                    }
                }
                #endregion


                if (pDialog != null)
                {
                    pDialog.PercentComplete = (int)percentAte;
                    pDialog.Title = Global.TipoPedido != TipoPedido.OrdemServico ? "Sincronizando\nPedido" : "Sincronizando\nOrdem de Serviço";
                }

                // Verifica fornecedores para compra ou custo
                if (config?.OrdemCompraTablet ?? false)
                {
                    percentInicio = percentAte;
                    percentAte = 85;
                    await SincronizarFornecProd(url, sql, _factoryFornecProd, pDialog, percentInicio, percentAte, percent, config);
                }

                percentInicio = percentAte;
                percentAte = 90;

                // Service-order mode syncs service orders with their items, details and images
                // instead of orders. In the other modes SincronizarPedido picks between sending
                // orders and sending only quotes.
                if (Global.TipoPedido == TipoPedido.OrdemServico)
                {
                    #region Ordem Serviço
                    await SincronizarOrdemServico(url, dhUltimaSincronizacao, dhAtual, config, _factoryOrdemServico, _factoryItemOrdemServico, _factoryItemDetalheOrdemServico, _factoryImagemOrdemServico,
                        _factoryPessoa, _factorySituacaoOrdemServico, _factoryVeiculo,
                        percentTotal,
                        percent,
                        percentAux,
                        percentInicio, percentAte, pDialog);
                    #endregion
                }
                else
                {
                    #region Pedido  
                    if (config?.SincronizarPedido ?? false)
                    {
                        if (Global.TipoPedido == TipoPedido.PedidoInterno)
                        {
                            await SincronizarPedidoInterno(url, dhUltimaSincronizacao, dhAtual, config, _factoryPedido, _factoryItemPedido, _factoryItemAcompanhamento, _factoryAcompanhamento, percentTotal, percent, percentAux,
                                percentInicio, percentAte, pDialog, idUnico);
                        }
                        else
                        {
                            // External orders also receive the matched tablet. Afterwards product
                            // balances changed since the server time are refreshed, so stock
                            // reflects the orders just sent.
                            await SincronizarPedidoExterno(url, dhUltimaSincronizacao, dhAtual, config, _factoryPedido, _factoryItemPedido, _factoryPessoa, _factoryTabelaPreco,
                                percentTotal, percent, percentAux,
                                percentInicio, percentAte, pDialog, tablet);
                            await AtualizaSaldoProdutos(url, sqlHOraAtual, _factoryProduto, config);
                        }
                    }
                    else
                    {
                        await SincronizarOrcamento(url, dhAtual, config, _factoryPedido, _factoryItemPedido, _factoryPessoa, _factoryTabelaPreco, percentTotal, percent, percentAux, percentInicio, percentAte, pDialog);
                    }
                    #endregion
                }

                percentInicio = percentAte;
                percentAte = 93;

                await SincronizarVisita(url, sql, dataServiceFactory, pDialog, percentInicio, percentAte, percent);

                if (pDialog != null)
                    pDialog.PercentComplete = (int)percentAte;

                percentInicio = percentAte;
                percentAte = 97;

                await SincronizarTroca(url, dhAtual, config, _factoryPedido, _factoryItemPedido, _factoryPessoa, percentTotal, percent, percentAux,
                    percentInicio, percentAte, pDialog);

                // Verifica fornecedores para compra ou custo
                if (config?.OrdemCompraTablet ?? false)
                {
                    // Purchase orders are followed by another balance refresh for the same reason.
                    await SincronizarOrdemCompra(url, dhAtual, config, _factoryPedido, _factoryItemPedido, _factoryPessoa, percentTotal, percent, percentAux, percentInicio, percentAte, pDialog);
                    await AtualizaSaldoProdutos(url, sqlHOraAtual, _factoryProduto, config);
                }

                // The baseline is saved only here, after all transfers. A failure earlier leaves
                // the old timestamp, so the next run asks for the same changes again. The saved
                // address is the one actually used, which may be the secondary one.
                config.UltimoEnderecoSincSucesso = url;
                config.DhUltimaSincronizacao = dhAtual;
                await _factoryConfiguracao.Update(config);

                percentInicio = percentAte;
                percentAte = 100;

                // The salesperson's product report runs after the main baseline is saved and keeps
                // its own timestamp on the salesperson record, so its incremental filter is
                // independent of the device-wide one.
                if (Global.CdVendedor > 0 && Global.TipoPedido == TipoPedido.PedidoExterno && !config.ModuloConsulta && config.HabilitarProdutosEmPedidoTablet)
                {
                    await SincronizarRelatorioProdutosPedido(url, sqlVendedor, dataServiceFactory, pDialog, percentInicio, percentAte, percent);
                    Global.Vendedor.DhUltimaSincronizacao = dhAtual;
                    await _factoryFuncionario.Update(Global.Vendedor);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failure on both server addresses, becomes this fixed
                // list of likely causes followed by the exception message.
                var erro = $"Possíveis Causas:\n • Endereço (URL) do servidor incorreto\n • Servidor de dados inacessível\n • Tarefa do servidor parada\n • Sua conexão de Internet\n\n{ex.Message}";

                return erro;
            }
            finally
            {
                // This runs on every exit from the try, so a failed or early-ended run never
                // leaves the device locked out of syncing again.
                Global.Sincronizando = false;
                _sincronizando = false;
            }

            // A completed run returns _erros, which was cleared at the start of this run.
            return _erros;
        }
    }
}
