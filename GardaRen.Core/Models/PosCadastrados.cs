/*
 * Locally stored setup of a payment terminal: its serial number, login, signing key, billing
 * sequence and the last token together with when it was generated. The key is assigned locally by
 * autoincrement.
 */
using System;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("PosCadastrados")]
    public class PosCadastrados
    {
        [PrimaryKey, AutoIncrement]
        public int CdPosCadastrados { get; set; }
        public string Descricao { get; set; }
        public string SerialPos { get; set; }
        public string UsuarioPos { get; set; }
        public string SenhaPos { get; set; }
        public string ChaveAssinatura { get; set; }
        public bool EmiteNfcePos { get; set; }
        public string IdCobranca { get; set; }
        public int SeqCobranca { get; set; }
        public string TokenPos { get; set; }
        public DateTime TokenGeneratedTime { get; set; }
    }
}
