/*
 * Result of a document emission: success flag, message, identifiers, the SEFAZ status code, the
 * XML, base64 print and PDF data, and the item codes.
 */
using System.Collections.Generic;

namespace GardaRen.Core.Models
{
    public class RetornoEmissaoDTO
    {
        public bool Sucesso { get; set; }
        public string Mensagem { get; set; }
        public int CdMovimento { get; set; }
        public int NumeroDocumento { get; set; }
        public int CodigoSituacaoSefaz { get; set; }
        public string DescricaoEvento { get; set; }
        public string XmlEmissao { get; set; }
        public string ImpressaoBase64 { get; set; }
        public string PdfBase64 { get; set; }
        public List<RetornoEmissaoItemDTO> ListaItens { get; set; }
    }
}
