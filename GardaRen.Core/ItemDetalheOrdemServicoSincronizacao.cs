/*
 * A JSON shape for a descricao line under a plain cd_os. origem_tablet is a getter-only true, so
 * Json.NET writes it as true every time and cannot set it when reading.
 */
using GardaRen.Core.Helpers;
using Newtonsoft.Json;
using System;

namespace GardaRen.Core
{
    public class ItemDetalheOrdemServicoSincronizacao
    {
        public int cd_os { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_tablet { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_movimento_tablet { get; set; }

        public string descricao { get; set; }
        public bool origem_tablet => true;
        public DateTime dh_ult_alteracao { get; set; }
    }
}
