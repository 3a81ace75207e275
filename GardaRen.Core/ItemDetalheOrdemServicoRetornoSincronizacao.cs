/*
 * A JSON shape keyed by cd_itens_os_servicos, where cd_os, cd_tablet and cd_movimento_tablet go
 * through NullIntConverter. Alterado and Alocado carry JsonIgnore, so Json.NET neither writes nor
 * reads them and they live only in memory.
 */
using GardaRen.Core.Helpers;
using Newtonsoft.Json;

namespace GardaRen.Core
{
    public class ItemDetalheOrdemServicoRetornoSincronizacao
    {
        public int cd_itens_os_servicos { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_os { get; set; }
        
        public string descricao { get; set; }
        
        [JsonConverter(typeof(NullIntConverter))]
        public int cd_tablet { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_movimento_tablet { get; set; }

        [JsonIgnore]
        public bool Alterado { get; set; }

        [JsonIgnore]
        public bool Alocado { get; set; }
    }
}
