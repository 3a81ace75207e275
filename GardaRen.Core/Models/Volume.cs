/*
 * Maps one volume row to the SQLite table "Volume", grouped by CdPedido. It also has an in-memory
 * callback and three [Ignore] display strings.
 */
using System;
using SQLite;

namespace GardaRen.Core.Models
{
	[Table("Volume")]
	public class Volume
	{
		[PrimaryKey, AutoIncrement]
		public int CdVolume { get; set; }
		public int CdPedido { get; set; }
		public string Especie { get; set; }
		public string Marca { get; set; }
		public int Quantidade { get; set; }
		public decimal PesoBruto { get; set; }
        public decimal PesoLiquido { get; set; }

        [Ignore]
		public Action<Volume> CallbackAdicaoVolume { get; set; }
        [Ignore]
        public string QuantidadeExtenso => $"Total: {Quantidade}";
        /// <summary>
        /// N3 prints three decimals with current-culture separators, so 12.5 shows as "Bruto:
        /// 12.500" under en-US.
        /// </summary>
        [Ignore]
        public string PesoBrutoExtenso => $"Bruto: {PesoBruto:N3}";
        [Ignore]
        public string PesoLiquidoExtenso => $"Líquido: {PesoLiquido:N3}";
    }
}
