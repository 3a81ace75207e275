/*
 * Holds one service-order line as a SQLite row and as a bindable object whose quantity, unit
 * price, discount percentage, discount amount and net total stay consistent. Each of the first
 * three setters recomputes the stored discount amount from the other values and raises
 * notifications so bound views refresh the total. Setting the discount amount or the total works
 * backwards, either to a percentage or, for a total above the current net, to a new unit price
 * with no discount. Members marked Ignore stay out of the table and are derived text or in-memory
 * links.
 */
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("ItemOrdemServico")]
    public class ItemOrdemServico : MvxNotifyPropertyChanged
    {
        [PrimaryKey, AutoIncrement]
        public int CdItemOrdemServicoInterno { get; set; }
        public int CdItemOrdemServicoExterno { get; set; }
        public int CdProduto { get; set; }
        public int? CdFuncionario { get; set; }
        public int CdOrdemServico { get; set; }
        public int CdOrdemServicoExterno { get; set; }
        public string Observacao { get; set; }
        public bool DadosAlterados { get; set; }
        public string DescricaoProdutoAlterada { get; set; }
        private decimal _quantidade;
        public decimal Quantidade
        {
            get => _quantidade;
            set
            {
                _quantidade = value;
                // The discount amount follows the new quantity at the unchanged percentage,
                // rounded to two places: 3 units at 10.00 with 5% give 1.50.
                _vlDesconto = System.Math.Round(_quantidade * this.PrUnitario * (this.PercDesconto / 100), 2);
                RaisePropertyChanged(() => this.Quantidade);
                RaisePropertyChanged(() => this.ValorTotal);
                RaisePropertyChanged(() => this.VlDescItemOS);
            }
        }
        /// <summary>
        /// Keeps the last price given through the PrUnitario setter. The ValorTotal setter writes
        /// _prUnitario directly without updating this, so a price raised by a total can later be
        /// put back.
        /// </summary>
        private decimal? _prUnitarioOriginal;
        private decimal _prUnitario;
        public decimal PrUnitario
        {
            get => _prUnitario;
            set
            {
                _prUnitario = value;
                _prUnitarioOriginal = _prUnitario;
                _vlDesconto = System.Math.Round(this.Quantidade * _prUnitario * (this.PercDesconto / 100), 2);
                RaisePropertyChanged(() => this.PrUnitario);
                RaisePropertyChanged(() => this.ValorTotal);
                RaisePropertyChanged(() => this.VlDescItemOS);
            }
        }
        private decimal _percDesconto;
        public decimal PercDesconto
        {
            get => _percDesconto;
            set
            {
                _percDesconto = value;
                _vlDesconto = System.Math.Round(this.Quantidade * this.PrUnitario * (_percDesconto / 100), 2);
                RaisePropertyChanged(() => this.PercDesconto);
                RaisePropertyChanged(() => this.ValorTotal);
                RaisePropertyChanged(() => this.VlDescItemOS);
            }
        }

        /// <summary>
        /// Left out of both the table and JSON output. Produto below is left out of the table only,
        /// so it still appears in JSON.
        /// </summary>
        [Ignore, JsonIgnore]
        public OrdemServico OrdemServico { get; set; }
        [Ignore]
        public Produto Produto { get; set; }
        private decimal _vlDesconto;
        [Ignore]
        public decimal VlDescItemOS
        {
            get => _vlDesconto;
            set
            {
                // The amount is turned into a three-decimal percentage, and the PercDesconto
                // setter then recomputes the amount from it. For example, 1.00 off 3 × 10.00 gives
                // 3.333% and back 1.00. When quantity times price is not positive, the typed
                // amount is kept and the percentage is left unchanged.
                _vlDesconto = value;
                if (this.Quantidade * this.PrUnitario > decimal.Zero)
                    this.PercDesconto = System.Math.Round((decimal)100 * _vlDesconto / (this.Quantidade * this.PrUnitario), 3);

                RaisePropertyChanged(() => this.PercDesconto);
                RaisePropertyChanged(() => this.ValorTotal);
                RaisePropertyChanged(() => this.VlDescItemOS);
            }
        }
        [Ignore]
        public decimal ValorDesconto => System.Math.Round(this.Quantidade * this.PrUnitario * (this.PercDesconto / 100), 2);
        [Ignore]
        public decimal ValorTotal
        {
            get => System.Math.Round(this.Quantidade * this.PrUnitario * (decimal.One - (this.PercDesconto / 100)), 2);
            set
            {
                // A total no greater than quantity times the remembered price, with the current
                // price differing from it, first undoes an earlier price rise. A null remembered
                // price makes the lifted comparison false, so this step is skipped.
                if (value <= _prUnitarioOriginal * this.Quantidade && _prUnitarioOriginal != this.PrUnitario)
                {
                    this._prUnitario = _prUnitarioOriginal ?? decimal.Zero;
                    RaisePropertyChanged(() => this.PrUnitario);
                }

                // A total above the unrounded net sets the price to total divided by quantity at
                // four decimals and clears the discount: 36 for 3 units at 10.00 gives 12.0000.
                if (this.Quantidade != decimal.Zero && value > (this.Quantidade * this.PrUnitario) * (decimal.One - (this.PercDesconto / 100)))
                {
                    this._prUnitario = System.Math.Round(value / this.Quantidade, 4);
                    this._percDesconto = decimal.Zero;
                    this._vlDesconto = decimal.Zero;

                    RaisePropertyChanged(() => this.PrUnitario);
                    RaisePropertyChanged(() => this.PercDesconto);
                    RaisePropertyChanged(() => this.VlDescItemOS);

                    return;
                }

                // Zero quantity or price leaves no base for a percentage, so the discount is
                // cleared.
                if (this.Quantidade == decimal.Zero || this.PrUnitario == decimal.Zero)
                {
                    this._percDesconto = decimal.Zero;
                    this._vlDesconto = decimal.Zero;
                }
                else
                {
                    // 28.50 for 3 × 10.00 gives 5.0000% and an amount of 1.50. After the 12.0000
                    // case, a total of 27 first restores 10.00, then gives 10.0000% and 3.00.
                    this._percDesconto = System.Math.Round((decimal)100 - value / (this.Quantidade * this.PrUnitario) * (decimal)100, 4);
                    this._vlDesconto = System.Math.Round(this.Quantidade * this.PrUnitario * (this._percDesconto / 100), 2);
                }

                RaisePropertyChanged(() => this.PercDesconto);
                RaisePropertyChanged(() => this.VlDescItemOS);
            }
        }

        [Ignore]
        public string CodigoProduto => this.Produto == null ? "Sem produto vinculado" : this.Produto.Codigo;
        [Ignore]
        public string NomeProduto
        {
            get
            {
                // Uses the no-product text when Produto is null, and otherwise prefers a non-empty
                // altered description over the product's own.
                return this.Produto == null ? "Sem produto vinculado" : string.IsNullOrEmpty(this.DescricaoProdutoAlterada) ? this.Produto.Descricao : this.DescricaoProdutoAlterada;
            }
        }
        [Ignore]
        public string Descricao
        {
            get
            {
                return this.CdProduto + "; " + this.Quantidade + "; " + this.PrUnitario;
            }
        }
        [Ignore]
        public string CodigoProdutoAux { get; set; }
        [Ignore]
        public string DescricaoProdutoAux { get; set; }
    }
}
