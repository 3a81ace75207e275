/*
 * Holds a company's name, address, tax identifiers and site, plus switches for the NFC-e, NF-e,
 * homologation and POS modules. Although it derives from MvxNotifyPropertyChanged, these
 * auto-properties raise no change notifications.
 */
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("Empresa")]
    public class Empresa : MvxNotifyPropertyChanged
    {
        [PrimaryKey]
        public int CdEmpresa { get; set; }

        public string Nome { get; set; }

        public string Endereco { get; set; }

        public int Numero { get; set; }

        public string Complemento { get; set; }

        public int CdCidade { get; set; }

        public string Telefone { get; set; }

        public string Cnpj { get; set; }

        public string InscricaoEstadual { get; set; }

        public int CategoriaEmpresa { get; set; }

        public string Site { get; set; }

        /// <summary>
        /// Plain stored flags. Nothing in this class ties them together, so any combination can be
        /// saved.
        /// </summary>
        public bool ModuloNfce { get; set; }
        public bool ModuloNfe { get; set; }
        public bool Homologacao { get; set; }

        public bool ModuloPos { get; set; }
    }
}
