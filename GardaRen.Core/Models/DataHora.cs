/*
 * A single-field shape for a current date and time value.
 */
using System;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SQLite;

namespace GardaRen.Core.Models
{
    public class DataHora
    {
        public DateTime dh_atual { get; set; }
    }
}
