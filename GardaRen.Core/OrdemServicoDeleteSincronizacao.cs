/*
 * A three-field JSON shape: a cd_os read and written through NullIntConverter, plus
 * exclusao_tablet and cd_funcionario_exclusao.
 */
using GardaRen.Core.Helpers;
using Newtonsoft.Json;

namespace GardaRen.Core
{
    public class OrdemServicoDeleteSincronizacao
    {
        [JsonConverter(typeof(NullIntConverter))]
        public int cd_os { get; set; }
        public bool exclusao_tablet { get; set; }
        public int cd_funcionario_exclusao { get; set; }
    }
}
