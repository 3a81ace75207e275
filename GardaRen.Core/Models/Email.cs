/*
 * Stores SMTP account settings and a message subject and body for one company.
 */
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("Email")]
    public class Email
    {
        [PrimaryKey]
        public int CdEmail { get; set; }

        public string EmailVal { get; set; }

        public string Senha { get; set; }

        public string Smtp { get; set; }

        public int Porta { get; set; }

        public bool Ssl { get; set; }

        public string Assunto { get; set; }

        public string CorpoEmail { get; set; }

        public string Usuario { get; set; }

        public int CdEmpresa { get; set; }

        #region Propriedades não espelhada

        /// <summary>
        /// Alias for EmailVal, kept out of the table, so reading or writing it changes the stored
        /// column.
        /// </summary>
        [Ignore]
        public string Endereco { get { return this.EmailVal; } set { this.EmailVal = value; } }
        #endregion

    }
}
