/*
 * A four-field JSON shape tying a cd_itens_pedido to a cd_comanda_acompanhamento, which goes
 * through NullIntConverter, with descricao and valor.
 */
namespace GardaRen.Core
{
    using GardaRen.Core.Helpers;
    using Newtonsoft.Json;
    public class ItemAcompanhamentoSincronizacao
    {
        public int cd_itens_pedido { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_comanda_acompanhamento { get; set; }
        
        public string descricao { get; set; }
        public decimal valor { get; set; }
    }
}
