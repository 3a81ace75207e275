/*
 * A three-field JSON shape for cd_itens_pedido. Alocado carries JsonIgnore, so it never passes
 * through Json.NET.
 */
using Newtonsoft.Json;

namespace GardaRen.Core
{
    public class ItemPedidoDeleteSincronizacao
    {
        public int cd_itens_pedido { get; set; }
        public bool exclusao_tablet { get; set; }
        public int cd_funcionario_exclusao { get; set; }

        [JsonIgnore]
        public bool Alocado { get; set; }
    }
}
