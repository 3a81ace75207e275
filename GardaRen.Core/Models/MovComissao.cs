/*
 * Maps one stored commission movement and adds text properties for display that are worked out
 * from the stored values and never written back. Members marked Ignore stay out of the table.
 */
using Newtonsoft.Json;
using GardaRen.Core.Helpers;
using SQLite;
using System;

namespace GardaRen.Core.Models
{
    [Table("MovComissao")]
    public class MovComissao
    {
        [PrimaryKey]
        public int CdMovComissao { get; set; }
        public DateTime DtMovto { get; set; }
        public decimal VlDocumento { get; set; }
        public decimal PercComissao { get; set; }
        public int CdFuncionario { get; set; }
        public int CdEmpresa { get; set; }
        public int? NumDoc { get; set; }
        public string Serie { get; set; }
        public DateTime DhAlteracao { get; set; }
        /// <summary>
        /// CdPessoa is read from and written to JSON through NullIntConverter.
        /// </summary>
        [JsonConverter(typeof(NullIntConverter))]
        public int CdPessoa { get; set; }
        public string Nome { get; set; }
        [Ignore]
        public string DocSerie
        {
            get
            {
                // There are three shapes: "Doc/Série: 15/A" with a series, "Doc/Série: 15" without
                // one, and just the label when there is no number.
                if (this.NumDoc != null)
                {
                    if (!string.IsNullOrEmpty(this.Serie))
                        return "Doc/Série: " + (NumDoc.ToString() + "/" + Serie);
                    else
                        return "Doc/Série: " + NumDoc.ToString();
                }
                else
                    return "Doc/Série: ";
            }
        }
        [Ignore]
        public string DataComissao
        {
            get
            {
                // The slashes in the format take the current culture's date separator.
                return "Data: " + DtMovto.ToString("dd/MM/yyyy");
            }
        }
        [Ignore]
        public string VlDocFormatado
        {
            get
            {
                return $"Vl Prod: R$ {VlDocumento.ToString("0.00")}";
            }
        }
        [Ignore]
        public string PercComissaoFormatado
        {
            get
            {
                return $"Perc.: {PercComissao.ToString("0.00")}";
            }
        }
        [Ignore]
        public string VlComissaoFormatado
        {
            get
            {
                // The commission is computed from the document value and percentage at each read,
                // in current-culture format: 200 at 5 gives 10.00.
                return $"Vl Comis: R$ {((VlDocumento) * (PercComissao / 100)).ToString("0.00")}";
            }
        }
        [Ignore]
        public bool OrigemFiltro { get; set; }
        [Ignore]
        public string DataInicioString { get; set; }
        [Ignore]
        public string DataFimString { get; set; }
    }
}
