/*
 * Maps one stored receivable or payable movement and adds display text for document, due date and
 * value. The text is built at each read and kept out of the table.
 */
using SQLite;
using System;

namespace GardaRen.Core.Models
{
    [Table("MovCpr")]
    public class MovCpr
    {
        [PrimaryKey]
        public int CdMovCpr { get; set; }
        public int CdEmpresa { get; set; }
        public DateTime DtMovto { get; set; }
        public decimal Valor { get; set; }
        public DateTime DtVcto { get; set; }
        public string Complemento { get; set; }
        public int CdPessoa { get; set; }
        public string Tipo { get; set; }
        public int NrParcela { get; set; }
        public string SerieDocto { get; set; }
        public int? NrDocto { get; set; }
        public int TotalParcelas { get; set; }
        public DateTime DhAlteracao { get; set; }
        public string Nome { get; set; }
        [Ignore]
        public string DocSerie
        {
            get
            {
                // "Doc/Série: 15/A" with a series, "Doc/Série: 15" without one, and only the label
                // when NrDocto is null.
                if (this.NrDocto != null)
                {
                    if (!string.IsNullOrEmpty(this.SerieDocto))
                        return "Doc/Série: " + (NrDocto.ToString() + "/" + SerieDocto);
                    else
                        return "Doc/Série: " + NrDocto.ToString();
                }
                else
                    return "Doc/Série: ";
            }
        }
        [Ignore]
        public string DataVcto
        {
            get
            {
                // The slashes take the current culture's date separator.
                return "Vcto: " + DtVcto.ToString("dd/MM/yyyy");
            }
        }
        [Ignore]
        public string ValorFormatado
        {
            get
            {
                // "0.00" uses the current culture's decimal separator, so 12.5 shows as 12.50 or
                // 12,50.
                return $"Valor: R$ {Valor.ToString("0.00")}";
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
