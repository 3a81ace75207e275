/*
 * Person record (customer, supplier or carrier flags) stored in the local SQLite table Pessoa and
 * exchanged as JSON. Properties marked [Ignore] get no table column. Properties that are also
 * [JsonIgnore] are screen and navigation state that CidadeListViewModel reads to decide where to
 * return after a city is picked. The marked int, bool and DateTime properties are read and written
 * through the named JSON converters. Inheriting MvxNotifyPropertyChanged gives no change events to
 * these auto-properties.
 */
using System;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using GardaRen.Core.Helpers;
using GardaRen.Core.Services;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("Pessoa")]
    public class Pessoa : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Left out of JSON.
        /// </summary>
        [JsonIgnore]
        public IAbreUrlService _abreUrlService;

        /// <summary>
        /// Local key assigned by SQLite on insert, separate from CdPessoaExterno.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int CdPessoaInterno { get; set; }
        /// <summary>
        /// Server-side code. ComissaoListViewModel joins MovComissao.CdPessoa against this column,
        /// not the local key.
        /// </summary>
        [JsonConverter(typeof(NullIntConverter))]
        public int CdPessoaExterno { get; set; }
        public string Nome { get; set; }
        public string NomeFantasia { get; set; }
        [JsonConverter(typeof(NullIntConverter))]
        public int TipoPessoa { get; set; }
        public string Cpf { get; set; }
        public string Cnpj { get; set; }
        public string InscricaoEstadual { get; set; }
        [JsonConverter(typeof(NullBoolConverter))]
        public bool Isento { get; set; }
        [JsonConverter(typeof(NullIntConverter))]
        public int CategoriaEmpresa { get; set; }
        public string Logradouro { get; set; }
        [JsonConverter(typeof(NullIntConverter))]
        public int Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string Cep { get; set; }
        [JsonConverter(typeof(NullIntConverter))]
        public int CdCidade { get; set; }
        public string Telefone { get; set; }
        public string Email { get; set; }
        public string Contato { get; set; }
        public string Observacao { get; set; }
        [JsonConverter(typeof(NullIntConverter))]
        public int CdGrupoPessoa { get; set; }
        [JsonConverter(typeof(NullIntConverter))]
        public int CdVendedor { get; set; }
        [JsonConverter(typeof(NullIntConverter))]
        public int CdRegiao { get; set; }
        [JsonConverter(typeof(NullIntConverter))]
        public int CdTabelaPreco { get; set; }
        [JsonConverter(typeof(NullIntConverter))]
        public int CdCondicao { get; set; }
        [JsonConverter(typeof(NullIntConverter))]
        public int TipoVenda { get; set; }
        [JsonConverter(typeof(NullBoolConverter))]
        public bool Cliente { get; set; }
        [JsonConverter(typeof(NullBoolConverter))]
        public bool Fornecedor { get; set; }
        [JsonConverter(typeof(NullBoolConverter))]
        public bool Transportador { get; set; }
        [JsonConverter(typeof(NullBoolConverter))]
        public bool Inativo { get; set; }
        [JsonConverter(typeof(MinDateTimeConverter))]
        public DateTime DataCadastro { get; set; }
        [JsonConverter(typeof(MinDateTimeConverter))]
        public DateTime DhAlteracao { get; set; }
        [JsonConverter(typeof(MinDateTimeConverter))]
        public DateTime DhAlteracaoInterna { get; set; }
        [JsonConverter(typeof(NullBoolConverter))]
        public bool Sincronizado { get; set; }

        [Ignore]
        public string NomeFantasiaOuRazao => !string.IsNullOrEmpty(NomeFantasia) ? NomeFantasia : Nome;

        /// <summary>
        /// Loaded object for CdCidade. It is neither stored nor sent, so code that changes the city
        /// sets both, as CidadeListViewModel does.
        /// </summary>
        [Ignore, JsonIgnore]
        public Cidade Cidade { get; set; }
        [Ignore, JsonIgnore]
        public GrupoPessoa GrupoPessoa { get; set; }
        /// <summary>
        /// Order or visit being edited while the person screens are open. CidadeListViewModel
        /// reuses this Pedido, or routes back to this Visita.
        /// </summary>
        [Ignore, JsonIgnore]
        public Pedido Pedido { get; set; }
        [Ignore, JsonIgnore]
        public Visita Visita { get; set; }

        /// <summary>
        /// Search state carried between screens. CidadeListViewModel copies these flags into a new
        /// Pedido when none is attached.
        /// </summary>
        [Ignore, JsonIgnore]
        public int CdCidadePesquisa { get; set; }
        [Ignore, JsonIgnore]
        public string DescricaoPesquisaPessoa { get; set; }
        [Ignore, JsonIgnore]
        public bool OrdemCompra { get; set; }
        [Ignore, JsonIgnore]
        public bool Troca { get; set; }
        [Ignore, JsonIgnore]
        public bool ModoPesquisa { get; set; }
        /// <summary>
        /// Checked first in CidadeListViewModel.Voltar, so it takes priority over
        /// ModoPesquisaVisita.
        /// </summary>
        [Ignore, JsonIgnore]
        public bool ModoPesquisaPessoa { get; set; }
        [Ignore, JsonIgnore]
        public bool ModoPesquisaNfe { get; set; }
        [Ignore, JsonIgnore]
        public bool ModoPesquisaFornecedorOC { get; set; }
        [Ignore, JsonIgnore]
        public bool ModoPesquisaOrdemServico { get; set; }
        [Ignore, JsonIgnore]
        public bool ModoPesquisaVeiculo { get; set; }
        [Ignore, JsonIgnore]
        public bool ModoPesquisaVisita { get; set; }
        [Ignore, JsonIgnore]
        public bool ModoPesquisaVisitaCidade { get; set; }
        [Ignore, JsonIgnore]
        public bool ModoPesquisaVisitaLista { get; set; }
    }
}
