/*
 * Plain snake_case model with vehicle fields like Veiculo's, but with no key, storage attributes
 * or computed text; it adds sem_placa and names the years ano and ano_modelo.
 */
using System;
using Newtonsoft.Json;
using GardaRen.Core.Helpers;

namespace GardaRen.Core.Models
{
    public class VeiculoSincronizacao
    {
        public string modelo { get; set; }
        public string placa { get; set; }
        public string cor { get; set; }
        public string frota { get; set; }
        public string km { get; set; }
        public string usuario { get; set; }
        public string ano_modelo { get; set; }
        public string chassi { get; set; }
        public string combustivel { get; set; }
        public string motor { get; set; }
        public string observacao { get; set; }
        public string ano { get; set; }
        /// <summary>
        /// Read and written through NullIntConverter, the same converter Veiculo uses for
        /// CdPessoaExterno.
        /// </summary>
        [JsonConverter(typeof(NullIntConverter))]
        public int cd_pessoa { get; set; }
        public bool sem_placa { get; set; }
        [JsonConverter(typeof(MinDateTimeConverter))]
        public DateTime dh_ult_alteracao { get; set; }
    }
}
