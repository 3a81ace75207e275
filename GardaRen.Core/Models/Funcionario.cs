/*
 * Holds an employee as a SQLite row: identity, region, commission, discount limit, password and a
 * set of permission flags. LoginService reads it in three ways: by code and password from the
 * sign-in screen, by code and saved password when restoring a session, and by Username in web
 * mode. It rejects any row whose Inativo flag is set. BloqueiaPreco is derived from two stored
 * flags and is not saved.
 */
using System;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using GardaRen.Core.Helpers;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("Funcionario")]
    public class Funcionario
    {
        public Funcionario()
        {
        }

        [PrimaryKey]
        public int CdFuncionario { get; set; }

        /// <summary>
        /// LoginService refuses to sign in a row with this flag set and reports "Usuário inativo".
        /// </summary>
        public bool Inativo { get; set; }

        public string Nome { get; set; }

        /// <summary>
        /// Used only by the web login path, which matches it to Configuracao.UsuarioWeb.
        /// </summary>
        public string Username { get; set; }

        public string Endereco { get; set; }

        public string Cargo { get; set; }

        public string Telefone { get; set; }

        public int? CdRegiao { get; set; }

        public string Regiao { get; set; }

        public decimal PercComissao { get; set; }

        public decimal LimiteDesconto { get; set; }

        /// <summary>
        /// Login(user, password) compares this case-insensitively through UPPER. Login() compares
        /// it exactly to Settings.SenhaUsuario, which is filled from this stored value on a
        /// successful sign-in.
        /// </summary>
        public string Senha { get; set; }

        /// <summary>
        /// Constants are fields, not properties, so sqlite-net maps no column for them.
        /// </summary>
        public const int Restrito = 0;

        public const int Liberado = 1;

        public bool ConsultaRestritaVendedor { get; set; }

        public bool ConsultaRestritaRegiao { get; set; }

        public bool BloqueiaPrecoMenor { get; set; }

        public bool BloqueiaPrecoMaior { get; set; }

        public bool ConsultaSemEstoque { get; set; }

        public bool BloqueiaEdicaoPessoa { get; set; }

        public bool BloqueiaCadastroPessoa { get; set; }

        public int? TipoAcesso { get; set; }

        public bool BloqueiaTabelaPreco { get; set; }

        public bool BloqueiaConsultaContas { get; set; }

        public DateTime DhUltimaSincronizacao { get; set; }

        public bool BloqueiaExclusaoPedidos { get; set; }
        public bool BloqueiaExclusaoItensPedidos { get; set; }

        public bool BloqueiaSincPedido { get; set; }
        public bool OcultaContagemEstoque { get; set; }

        /// <summary>
        /// JSON for this code is read through NullIntConverter, while the column itself stays a
        /// plain int.
        /// </summary>
        [JsonConverter(typeof(NullIntConverter))]
        public int CdTabelaPreco { get; set; }

        /// <summary>
        /// True only when both BloqueiaPrecoMaior and BloqueiaPrecoMenor are set. A single blocked
        /// direction gives false.
        /// </summary>
        [Ignore]
        public bool BloqueiaPreco
        {
            get
            {
                return this.BloqueiaPrecoMaior && this.BloqueiaPrecoMenor;
            }
        }
    }
}
