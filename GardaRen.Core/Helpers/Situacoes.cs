namespace GardaRen.Core.Helpers
{
    // Valores de Pedido.Situacao: 2 enviado, 5 aberto, 6 finalizado (a enviar), 7 atualizado (Externo);
    // 4 finalizado, 5 aberto, 7 a emitir, 8 emitido, 9 a entregar, 10 cancelado fiscal (Web).
    public enum EnumPedidoSituacao
    {
        /// <summary>
        /// The value 5 is repeated in PedidoStatus, Enumerador.SituacaoPedido, SituacaoMovimento
        /// and Global.Situacao. Changing one alone breaks comparisons between them.
        /// </summary>
        Aberto = 5,
        Finalizado = 6,
        Atualizado = 7
    }

    public enum PedidoStatus
    {
        /// <summary>
        /// The item wrappers use 3 to block deleting lines that have already been synchronized.
        /// </summary>
        ATENDIDO_PARCIAL = 3,
        ABERTO = 5
    }

    public static class Enumerador
    {
        public enum SituacaoPedido
        {
            ABERTO = 5
        }
    }

    public static class SituacaoMovimento
    {
        public const int Aberto = 5;
    }

    public enum EnumPessoaTipoVenda
    {
        Bloqueada = 0,
        TabelaPrecoEspecial = 2,
        CarregaPromocao = 5
    }

    public static class TipoVenda
    {
        public const int Todos = 3;
    }

    public static class CondicaoPagamentoTipo
    {
        public const int AVista = 0;
    }
}
