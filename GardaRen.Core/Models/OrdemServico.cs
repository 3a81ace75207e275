/*
 * Service-order row stored in the OrdemServico table and used as a bindable model. Its totals come
 * from ItemOSList while that list is loaded and from the stored backing values otherwise. The same
 * property therefore shows a saved figure or a live one, depending on whether the items were
 * fetched. Properties marked Ignore and JsonIgnore hold related records, lists and screen state
 * that are neither columns nor serialized.
 */
using System;
using System.Linq;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("OrdemServico")]
    public class OrdemServico : MvxNotifyPropertyChanged
    {
        private decimal _valorDesconto;
        private decimal _valorAcrescimo;
        private decimal _percentualAcrescimo;
        private decimal _valorProdutos;
        private decimal _valorDescontoItens;
        private decimal _valorOrdemServico;

        /// <summary>
        /// Local key assigned by SQLite on insert; the external code and id fields are separate
        /// from it.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int CdOrdemServicoInterno { get; set; }
        public int CdOrdemServicoExterno { get; set; }
        public string IdOrdemServicoExterno { get; set; }
        public int NumeroOrdemServico { get; set; }
        public int CdEmpresa { get; set; }
        public int CdVeiculo { get; set; }
        public int CdPessoa { get; set; }
        public int CdPessoaExterno { get; set; }
        public int CdVendedor { get; set; }
        public int CdCondicaoPagamento { get; set; }
        public int CdSituacaoOrdemServico { get; set; }
        public DateTime DtOrdemServico { get; set; }
        public string Km { get; set; }
        public string Observacao { get; set; }
        public int? CdFuncionarioExclusao { get; set; }
        public bool Excluir { get; set; }
        public bool DadosAlterados { get; set; }

        public decimal ValorDesconto
        {
            get => _valorDesconto;
            set
            {
                // SetProperty returns false when the value is unchanged, so ValorOrdemServico is
                // re-announced only on a real change.
                if (!SetProperty(ref _valorDesconto, value))
                    return;
                RaisePropertyChanged(() => ValorOrdemServico);
            }
        }

        public decimal ValorAcrescimo
        {
            get => _valorAcrescimo;
            set
            {
                if (!SetProperty(ref _valorAcrescimo, value))
                    return;
                RaisePropertyChanged(() => ValorOrdemServico);
            }
        }

        public decimal PercentualAcrescimo
        {
            get => _percentualAcrescimo;
            set
            {
                if (!SetProperty(ref _percentualAcrescimo, value))
                    return;
                RaisePropertyChanged(() => ValorOrdemServico);
            }
        }

        // Com os itens carregados os valores vêm deles; senão, do que foi gravado
        public decimal ValorProdutos
        {
            // The items are summed first and then rounded once with banker's rounding, so a sum of
            // 10.125 gives 10.12 and 10.135 gives 10.14.
            get => ItemOSList == null ? _valorProdutos : Math.Round(ItemOSList.Sum(s => s.Quantidade * s.PrUnitario), 2);
            // Only stores the backing value, which is shown while ItemOSList is null; no change is
            // raised.
            set => _valorProdutos = value;
        }

        public decimal ValorDescontoItens
        {
            // Not rounded, unlike ValorProdutos.
            get => ItemOSList == null ? _valorDescontoItens : ItemOSList.Sum(s => s.ValorDesconto);
            set => _valorDescontoItens = value;
        }

        public decimal ValorOrdemServico
        {
            get
            {
                if (ItemOSList == null)
                {
                    return _valorOrdemServico;
                }

                decimal valorItens = ItemOSList.Sum(s => s.ValorTotal);
                // The percent surcharge applies to the item total before the fixed amounts: items
                // worth 100.00 at 10% give 110.00, then minus ValorDesconto 5.00 plus
                // ValorAcrescimo 2.00 gives 107.00; ValorDescontoItens is not part of this
                // formula.
                return Math.Round(valorItens * (1 + PercentualAcrescimo / 100), 2) - ValorDesconto + ValorAcrescimo;
            }
            set => _valorOrdemServico = value;
        }

        [Ignore, JsonIgnore]
        public string ValorDescontoString { get; set; }
        [Ignore, JsonIgnore]
        public bool ModoPesquisa { get; set; }
        [Ignore, JsonIgnore]
        public bool ObsClienteJaInformada { get; set; }

        [Ignore, JsonIgnore]
        public Pessoa Pessoa { get; set; }
        [Ignore, JsonIgnore]
        public Veiculo Veiculo { get; set; }
        [Ignore, JsonIgnore]
        public CondicaoPagamento CondicaoPagamento { get; set; }
        [Ignore, JsonIgnore]
        public SituacaoOrdemServico SituacaoOrdemServico { get; set; }
        /// <summary>
        /// Null means the items were not loaded; assigning any collection, even an empty one,
        /// switches all three totals to item-based values, and an empty one makes the item sums 0.
        /// </summary>
        [Ignore, JsonIgnore]
        public MvxObservableCollection<ItemOrdemServico> ItemOSList { get; set; }
        [Ignore, JsonIgnore]
        public MvxObservableCollection<ItemDetalheOrdemServico> ItemDetalheOSList { get; set; }
        [Ignore, JsonIgnore]
        public MvxObservableCollection<ImagemOrdemServico> ImagemOSList { get; set; }
    }
}
