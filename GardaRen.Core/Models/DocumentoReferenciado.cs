/*
 * Stores a fiscal document referenced by an order in an auto-numbered SQLite row. It derives two
 * display strings from the document type code, Tipo. Each type shows only the fields it uses: an
 * access key, a number and series, or a FunRural percentage. Both derived properties are marked
 * Ignore, so they are computed on read and never stored. An unrecognised Tipo, including null,
 * makes both return null.
 */
using Newtonsoft.Json;
using GardaRen.Core.Helpers;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("DocumentoReferenciado")]
    public class DocumentoReferenciado
    {
        /// <summary>
        /// AutoIncrement lets SQLite assign the key on insert, so new rows can leave it at zero.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int CdDocumentoReferenciado { get; set; }
        public int CdPedido { get; set; }
        public string CodigoChave { get; set; }
        public virtual decimal PercFunRural { get; set; }
        public virtual string AnoMes { get; set; }
        [JsonConverter(typeof(NullIntConverter))]
        public virtual int NrNota { get; set; }
        [JsonConverter(typeof(NullIntConverter))]
        public virtual int Serie { get; set; }
        public virtual string Tipo { get; set; }

        /// <summary>
        /// "NFP" and "NP" both map to "Nota Produtor". Any other code yields null.
        /// </summary>
        [Ignore]
        public virtual string TipoExtenso
        {
            get
            {
                switch (this.Tipo)
                {
                    case "NF":
                        return "NF-e ou NFC-e";
                    case "NFP":
                    case "NP":
                        return "Nota Produtor";
                    case "CF":
                        return "Cupom Fiscal";
                    case "1A":
                        return "NF modelo 1A";
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// "NFP" shows key and FunRural, while "NP" shows number, series and FunRural. For example,
        /// Tipo "NP" with NrNota 123, Serie 1 and PercFunRural 2.5 gives "Nr: 123, Série: 1,
        /// FunRural: 2.50%" under a point-decimal culture.
        /// </summary>
        [Ignore]
        public virtual string Descricao
        {
            get
            {
                switch (this.Tipo)
                {
                    case "NFP":
                        return $"Chave: {this.CodigoChave}, FunRural: {this.PercFunRural:N2}%";
                    case "NF":
                        return $"Chave: {this.CodigoChave}";
                    case "NP":
                        return $"Nr: {this.NrNota}, Série: {this.Serie}, FunRural: {this.PercFunRural:N2}%";
                    case "CF":
                        return $"Nr: {this.NrNota}";
                    case "1A":
                        return $"Nr: {this.NrNota}, Série: {this.Serie}";
                    default:
                        return null;
                }
            }
        }
    }
}
