/*
 * Stores a payment method keyed by its external code, with an inactive flag, plus a one-field sync
 * id shape.
 */
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("FormaPagamento")]
    public class FormaPagamento
    {
        [PrimaryKey]
        public int CdFormaPagtoExterno { get; set; }
        public string Descricao { get; set; }
        public bool Inativo { get; set; }
    }

    public class FormaPagamentoIdSincronizacao
    {
        public int cd_forma_pagto { get; set; }
    }
}
