/*
 * Holds a city row with accented and unaccented names, state and country, and builds a combined
 * label for display.
 */
using System;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("Cidade")]
    public class Cidade
    {
        [PrimaryKey]
        public int CdCidade { get; set; }

        public string Descricao { get; set; }

        public string DescricaoSemAcento { get; set; }
    
        public string Uf { get; set; }
  
        public string Pais { get; set; }

        #region Propriedades não espelhada
        [Ignore]
        public string DescricaoCompleta
        {
            get
            {
                // Joins name and state with " - ", for example "Curitiba - PR". Neither value is
                // checked for null, so a missing state leaves a trailing " - ".
                return String.Format("{0} - {1}", this.Descricao, this.Uf);
            }
        }

        #endregion
    }
}
