/*
 * A three-field JSON shape: a cd_pedido read and written through NullIntConverter, plus
 * exclusao_tablet and cd_funcionario_exclusao.
 */
using GardaRen.Core.Helpers;
using Newtonsoft.Json;

namespace GardaRen.Core
{
    public class PedidoDeleteSincronizacao
    {
        [JsonConverter(typeof(NullIntConverter))]
        public int cd_pedido { get; set; }
        public bool exclusao_tablet { get; set; }
        public int cd_funcionario_exclusao { get; set; }
    }
}
