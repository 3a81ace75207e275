/*
 * Holds the device's settings as one SQLite row: sync server paths, port and timing, tablet and
 * Android feature switches, printing options, POS credentials and token, and sales-suggestion
 * parameters. LoginService reads this row by key 1. It uses IsWeb and UsuarioWeb to pick the web
 * sign-in path, and TipoPedido to set the session's order type. Properties tagged with a JSON
 * converter are deserialized through helper converters instead of Newtonsoft's default int and
 * bool handling.
 */
using System;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using GardaRen.Core.Helpers;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("Configuracao")]
    public class Configuracao
    {
        /// <summary>
        /// LoginService loads the configuration with Get(1), so the active settings are expected
        /// under key 1. When that row is absent, login falls back to PedidoExterno and skips the
        /// web path.
        /// </summary>
        [PrimaryKey]
        public int CdConfiguracao { get; set; }
        public string CaminhoBase { get; set; }
        public string CaminhoBaseSecundario { get; set; }
        public int PortaBase { get; set; }
        public string UltimoEnderecoSincSucesso { get; set; }
        public int TimeoutSincronizacao { get; set; }
        public int SegundosSincronizacao { get; set; }
        public int CodigoEmpresaSincronizacao { get; set; }
        public bool SincronizarSempre { get; set; }
        public bool ControlaDadosPessoa { get; set; }
        public bool SincronizarPedido { get; set; }
        public bool TrocaTablet { get; set; }
        public bool OrcamentoTablet { get; set; }
        public bool OrdemCompraTablet { get; set; }
        public bool OrdemCompraCustoTablet { get; set; }
        public bool RelatorioZebrado { get; set; }
        public bool SalvarPedidoPendente { get; set; }
        public bool ModuloConsulta { get; set; }
        public int CdTablet { get; set; }
        public int CdCondicaoPagamentoPadrao { get; set; }
        public string SerialTablet { get; set; }
        public string NomeDispositivo { get; set; }
        public string VersaoMinimaTablet { get; set; }
        public bool BloqueiaAtualizacaoMobile { get; set; }
        public bool PermiteLetrasProduto { get; set; }
        public bool OrdenarComprados { get; set; }
        /// <summary>
        /// When true, LoginService signs in the Funcionario whose Username equals UsuarioWeb, with
        /// no password comparison.
        /// </summary>
        public bool IsWeb { get; set; }
        public int TamanhoImpressao { get; set; }
        public int TipoImpressao { get; set; }
        /// <summary>
        /// Matched against Funcionario.Username when IsWeb is set.
        /// </summary>
        public string UsuarioWeb { get; set; }
        public string SenhaWeb { get; set; }
        public string SerialPos { get; set; }
        public int IdCobranca { get; set; }
        public int SeqCobranca { get; set; }
        public string ChaveAssinatura { set; get; }
        public string UsuarioPos { get; set; }
        public string SenhaPos { get; set; }
        public string TokenPos { get; set; }
        public DateTime TokenGeneratedTime { get; set; }
        public bool EmiteNfcePos { get; set; }

        /// <summary>
        /// Stored as a plain int column. JSON for it is read through NullIntConverter from the
        /// Helpers namespace.
        /// </summary>
        [JsonConverter(typeof(NullIntConverter))]
        public int LimiteTablets { get; set; }

        public DateTime DhUltimaSincronizacao { get; set; }
        public DateTime DhUltimaSincronizacaoPedido { get; set; }

        /// <summary>
        /// With AmbosPedidos, the value saved in Settings.TipoPedido decides the session's order
        /// type at login. Any other value is applied directly and written back to Settings as its
        /// integer.
        /// </summary>
        public TipoPedido TipoPedido { get; set; }

        /// <summary>
        /// Stored as a plain bool column. JSON for it is read through NullBoolConverter.
        /// </summary>
        [JsonConverter(typeof(NullBoolConverter))]
        public bool ExibeComissaoTablet { get; set; }

        [JsonConverter(typeof(NullBoolConverter))]
        public bool NaoPermitirNegativarPedido { get; set; }
        public bool AdicaoSeparadaTablet { get; set; }
        public bool UtilizaImagemTablet { get; set; }
        public bool LiberaCodigoBarras { get; set; }
        public bool ConsultaMovCprTablet { get; set; }
        public bool HabilitarVisitasTablet { get; set; }
        public bool HabilitarProdutosEmPedidoTablet { get; set; }
        public bool ExibirTodosMovCprTablet { get; set; }
        public bool DeletarPedidoTablet { get; set; }

        public bool PedidoInternoResumidoTablet { get; set; }
        public bool PedidoInternoSemItensTablet { get; set; }

        public bool DataEntregaPedAndroid { get; set; }
        public bool HabilitarImpNaoFiscalPedAndroid { get; set; }
        public bool InserirProdutoDiretoPedAndroid { get; set; }
        public bool ManterLeitorBarrasAbertoPedAndroid { get; set; }
        public bool ExibirImagensImpressaoPedAndroid { get; set; }
        public bool ExibirCodigoProdutoPedAndroid { get; set; }
        public bool ExibirQuantidadePedAndroid { get; set; }
        public bool ExibirFretePedAndroid { get; set; }
        public bool ExibirFormaPagtoPedAndroid { get; set; }
        public bool ExibirCustoProdutoAndroid { get; set; }
        public bool ExibirEanTribAndroid { get; set; }

        public bool EnviaEmailSes { get; set; }
        public int CdEmpresa { get; set; }
        public bool ExibirClientesSemVendedor { get; set; }
        public bool ContEstoqueTablet { get; set; }
        public bool InserirEanTrib { get; set; }
        public bool VisitasNaoObrigarGps { get; set; }
        public bool SemVeiculoOs { get; set; }
        public bool BuscarVeiculoOs { get; set; }
        public bool ExibirCnpjPreVendas { get; set; }
        public bool ImagemOrdemServico { get; set; }
        public bool AplicarIndiceCondicaoPedido { get; set; }
        public bool isSettings { get; set; }
        public bool ProdutoSugeridoAndroid { get; set; }
        public int BILimiteSugestao { get; set; }
        public int BIMesesSugestao { get; set; }
        public double BIQtDesvioPadrao { get; set; }
        public bool PesquisaProdutoAvancada { get; set; }
        /// <summary>
        /// Ignored by sqlite-net, so it stays at its default when the row is loaded from the
        /// database.
        /// </summary>
        [Ignore]
        public PosCadastrados PosCadastrados { get; set; }
    }

    /// <summary>
    /// A separate JSON shape carrying only a payment-condition code. It has no table attribute and
    /// is not part of the Configuracao row.
    /// </summary>
    public class ConfiguracaoWeb
    {
        public int CdCondicaoPagamento { get; set; }
    }
}
