/*
 * Maps a vehicle record to the SQLite table "Veiculo". The stored columns hold the vehicle data, a
 * local auto-increment key beside CdVeiculoExterno, a sync flag and two change timestamps. The
 * [Ignore] members are computed or in-memory only and get no column.
 */
using System;
using Newtonsoft.Json;
using GardaRen.Core.Helpers;
using SQLite;


namespace GardaRen.Core.Models
{
    [Table("Veiculo")]
    public class Veiculo
    {
        /// <summary>
        /// sqlite-net assigns this key on insert, and it does not depend on CdVeiculoExterno.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int CdVeiculoInterno { get; set; }
        public int CdVeiculoExterno { get; set; }
        public string Modelo { get; set; }
        public string Placa { get; set; }
        public string Cor { get; set; }
        public string Frota { get; set; }
        public string Km { get; set; }
        public string Usuario { get; set; }
        public string AnoFabricacao { get; set; }
        public string AnoModelo { get; set; }
        public string Chassi { get; set; }
        public string Combustivel { get; set; }
        public string Motor { get; set; }
        public string Observacao { get; set; }
        [JsonConverter(typeof(NullIntConverter))]
        public int CdPessoaExterno { get; set; }
        public int CdPessoaInterno { get; set; }
        public bool Sincronizado { get; set; }
        [JsonConverter(typeof(MinDateTimeConverter))]
        public DateTime DhAlteracao { get; set; }
        [JsonConverter(typeof(MinDateTimeConverter))]
        public DateTime DhAlteracaoInterna { get; set; }

        [Ignore]
        public string PlacaAux => $"Placa: {Placa}";
        /// <summary>
        /// Each empty or null year prints as "????": AnoFabricacao set and AnoModelo null gives
        /// "Ano Fab: &lt;AnoFabricacao&gt; - Modelo: ????".
        /// </summary>
        [Ignore]
        public string AnoAux => $"Ano Fab: {(string.IsNullOrEmpty(AnoFabricacao) ? "????" : AnoFabricacao)} - Modelo: {(string.IsNullOrEmpty(AnoModelo) ? "????" : AnoModelo)}";
        [Ignore]
        public bool ModoPesquisa { get; set; }
        [Ignore]
        public OrdemServico OrdemServico { get; set; }
    }
}
