/*
 * Process-wide state shared by the whole app through static properties. It holds the logged-in
 * session (seller, company, order type), sync progress flags, the item lists of the order being
 * edited, paths and versions, and flags copied from Configuracao. Database.Abrir fills CaminhoBase
 * and Pedido reads ExibeOrcamento, so each value must be set before the code that reads it runs.
 * The module flags are read live from EmpresaAtual instead of being stored.
 */
using System.Collections.Generic;
using GardaRen.Core.Models;
using GardaRen.Core.ViewModels;

namespace GardaRen.Core.Helpers
{
    public static class Global
    {
        // Sessão
        public static int CdVendedor { get; set; }
        public static Funcionario Vendedor { get; set; }
        public static Empresa EmpresaAtual { get; set; }
        public static TipoPedido TipoPedido { get; set; }
        public static bool IsWeb { get; set; }
        public static bool ValidaComandaAtiva { get; set; }
        public static bool DeveDeslogar { get; set; }
        public static bool Sincronizando { get; set; }
        public static int? AuxSegundoSinc { get; set; }
        public static int? AuxTimeoutSinc { get; set; }
        /// <summary>
        /// Starts null, unlike ItensPedidoRemovidos, which begins as an empty list; code that reads
        /// ItensPedido must allow for null.
        /// </summary>
        public static List<ItemPedido> ItensPedido { get; set; }
        public static List<ItemPedido> ItensPedidoRemovidos { get; set; } = new List<ItemPedido>();
        public static PedidoPagerPdvViewModel PedidoPagerPdvViewModel { get; set; }
        public static bool OrigemPedido { get; set; }
        public static string CaminhoBase { get; set; }
        public static string VersaoSoftware { get; set; }
        public static string VersaoRms { get; set; }
        public static string UrlAtualizacao { get; set; } = "https://updates.example/PedidoApp.apk";

        // Módulos da empresa atual
        public static bool ModuloNfe => EmpresaAtual?.ModuloNfe ?? false;
        /// <summary>
        /// Like ModuloNfe, these read EmpresaAtual on every call and give false while no company is
        /// set, so they follow EmpresaAtual as soon as it is replaced.
        /// </summary>
        public static bool ModuloNfce => EmpresaAtual?.ModuloNfce ?? false;
        public static bool ModuloPos => EmpresaAtual?.ModuloPos ?? false;

        // Cópias da Configuracao
        public static bool ExibeOrcamento { get; set; }
        /// <summary>
        /// Plain copies with no link back to Configuracao; each keeps its value until it is
        /// assigned again.
        /// </summary>
        public static bool ExibeTroca { get; set; }
        public static bool ExibeOrdemCompra { get; set; }
        public static bool ExibeCustoOrdemCompra { get; set; }
        public static bool ExibeImagem { get; set; }
        public static bool LiberaCodigoBarras { get; set; }
        public static bool InserirEanTrib { get; set; }
        public static bool OrdernarComprados { get; set; }
        public static int CondicaoPagamentoPadrao { get; set; }
        public static bool ModuloConsulta { get; set; }
        public static bool ModuloContagemEstoque { get; set; }
        public static bool ExibeComissaoTablet { get; set; }
        public static bool ConsultaMovCprTablet { get; set; }
        public static bool ExibirTodosMovCprTablet { get; set; }
        public static bool HabilitarVisitasTablet { get; set; }
        public static bool HabilitarProdutosEmPedidoTablet { get; set; }
        public static bool PedidoInternoResumidoTablet { get; set; }
        public static bool PedidoInternoSemItensTablet { get; set; }
        public static bool NaoPermitirNegativarPedido { get; set; }
        public static bool AdicaoSeparadaTablet { get; set; }
        public static bool SemVeiculoOs { get; set; }
        public static bool BuscarVeiculoOs { get; set; }
        public static bool ImagemOrdemServico { get; set; }
        public static bool ExibirProdutoSugerido { get; set; }
        public static bool PermiteLetrasProduto { get; set; }

        // Situações de movimento Web (Pedido.Situacao)
        public static class Situacao
        {
            /// <summary>
            /// Web situation codes; 5 and 7 share numbers with the Externo codes in
            /// EnumPedidoSituacao, where 7 means Atualizado, so the order's origin decides what a
            /// number means.
            /// </summary>
            public const int Finalizado = 4;
            public const int Aberto = 5;
            public const int AEmitir = 7;
            public const int Emitido = 8;
            public const int AEntregar = 9;
            public const int CanceladoFiscal = 10;
        }
    }
}
