/*
 * Stores one opening-hours entry per company and weekday, with start and end held as integers and
 * an active flag.
 */
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using GardaRen.Core.Helpers;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("HorarioFuncionamento")]
    public class HorarioFuncionamento
    {
        [PrimaryKey]
        public int CdHorarioFuncionamento { get; set; }

        public int CdEmpresa { get; set; }

        public bool Ativo { get; set; }

        public string DiaSemana { get; set; }

        public int HorarioInicio { get; set; }

        public int HorarioTermino { get; set; }

    }
}
