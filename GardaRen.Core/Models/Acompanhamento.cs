/*
 * Describes an add-on as a SQLite row keyed by CdAcompanhamento, with a formatted price for
 * display and an in-memory link to its order item. The base class is MvxNotifyPropertyChanged, but
 * these auto-properties raise no change notifications of their own.
 */
using System;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("Acompanhamento")]
    public class Acompanhamento : MvxNotifyPropertyChanged
    {
        [PrimaryKey]
        public int CdAcompanhamento { get; set; }
        public int CdProdutoExterno { get; set; }
        public string Descricao { get; set; }
        public decimal Valor { get; set; }
        public bool Marcado { get; set; }

        #region Propriedades não espelhadas

        [Ignore]
        public string ValorFormatado
        {
            get
            {
                // A zero value shows as "R$ 0,00". Any other value gets a plus sign and two
                // decimals in the current culture, so 3.5 becomes "R$ +3,50" under a comma-decimal
                // culture.
                if (this.Valor == default(decimal))
                    return "R$ 0,00";
                else
                    return String.Format("R$ +{0}", Valor.ToString("0.00"));
            }
        }

        [Ignore]
        public ItemPedido ItemPedido { get; set; }

        #endregion
    }
}
