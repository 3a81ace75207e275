/*
 * Holds one order line as a SQLite row and as a bindable object. The setters for quantity, unit
 * price and discount percentage keep the discount amount in step and raise notifications for the
 * total and the pack-size text. Setting the discount amount or the total works backwards, either
 * to a percentage or, for a larger total, to a new price with no discount. The total adds the
 * accompaniment amount on top of the discounted product value, while AdicionarAcompanhamento only
 * records accompaniment entries in an in-memory list.
 */
using Acr.UserDialogs;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace GardaRen.Core.Models
{
    [Table("ItemPedido")]
    public class ItemPedido : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// SQLite assigns this key on insert. AdicionarAcompanhamento copies its current value into
        /// each new accompaniment.
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public int CdItemPedidoInterno { get; set; }
        public int CdItemPedidoExterno { get; set; }
        public int CdTabelaPrecoProduto { get; set; }
        public int CdProduto { get; set; }
        public int? CdFuncionario { get; set; }
        public int? CdFuncionarioExclusao { get; set; }
        /// <summary>
        /// Stays null until the first AdicionarAcompanhamento call and is not stored as a column.
        /// </summary>
        [Ignore]
        public MvxObservableCollection<ItemAcompanhamento> ItemAcompanhamentos { get; set; }
        [Ignore]
        public Produto Produto { get; set; }
        public int CdPedido { get; set; }
        public int CdPedidoExterno { get; set; }
        // Cópia de CdPedidoExterno gravada como coluna, para as consultas; lida, não altera nada
        [JsonIgnore]
        public int IdPedido { get => CdPedidoExterno; set { } }
        [Ignore, JsonIgnore]
        public Pedido Pedido { get; set; }
        private decimal _quantidade;
        public decimal Quantidade
        {
            get => _quantidade;
            set
            {
                _quantidade = value;
                // The discount amount follows the new quantity at the unchanged percentage, two
                // decimals: 4 units at 2.50 with 10% give 1.00.
                _vlDesconto = System.Math.Round(_quantidade * this.PrUnitario * (this.PercDesconto / 100), 2);
                RaisePropertyChanged(() => this.Quantidade);
                RaisePropertyChanged(() => this.ValorTotal);
                RaisePropertyChanged(() => this.VlDescItemPed);
                RaisePropertyChanged(() => this.ValorQtdCaixa);
            }
        }
        public decimal Saldo { get; set; }
        /// <summary>
        /// Holds the last price set through PrUnitario. The ValorTotal setter changes _prUnitario
        /// directly and leaves this alone, so it can restore the price later.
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
                RaisePropertyChanged(() => this.VlDescItemPed);
                RaisePropertyChanged(() => this.ValorQtdCaixa);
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
                RaisePropertyChanged(() => this.VlDescItemPed);
                RaisePropertyChanged(() => this.ValorQtdCaixa);
            }
        }
        private decimal _valorAcompanhamentos;
        /// <summary>
        /// Added after the discounted product value in ValorTotal. Setting it only refreshes the
        /// total, and AdicionarAcompanhamento never sets it.
        /// </summary>
        public decimal ValorAcompanhamentos
        {
            get => _valorAcompanhamentos;
            set
            {
                _valorAcompanhamentos = value;
                RaisePropertyChanged(() => this.ValorTotal);
            }
        }
        public string Observacao { get; set; }
        public string ModoPreparo { get; set; }
        public bool PrecoAlterado { get; set; }
        public string DescricaoProdutoAlterada { get; set; }
        [Ignore]
        public bool ExibeEditarItem { get; set; }
        [Ignore]
        public string ModoPreparoConcat
        {
            get
            {
                // Empty when there is no preparation text. Otherwise the product's own title is
                // the label when present, else the fixed label, giving "• title: text".
                if (string.IsNullOrEmpty(ModoPreparo))
                    return string.Empty;
                else if (Produto != null && !string.IsNullOrEmpty(Produto.TituloModoPreparo))
                    return $"• {Produto.TituloModoPreparo}: {ModoPreparo}";
                else
                    return $"• Modo de Preparo: {ModoPreparo}";
            }
        }
        private decimal _vlDesconto;
        [Ignore]
        public decimal VlDescItemPed
        {
            get => _vlDesconto;
            set
            {
                // The amount becomes a three-decimal percentage, and the PercDesconto setter then
                // recomputes the amount, which can round away what was typed: 0.01 off 3 × 1000.00
                // gives 0.000% and back 0.00. When quantity times price is not positive, the
                // amount stays as given and the percentage is unchanged.
                _vlDesconto = value;
                if (this.Quantidade * this.PrUnitario > decimal.Zero)
                    this.PercDesconto = System.Math.Round((decimal)100 * _vlDesconto / (this.Quantidade * this.PrUnitario), 3);

                RaisePropertyChanged(() => this.PercDesconto);
                RaisePropertyChanged(() => this.ValorTotal);
                RaisePropertyChanged(() => this.VlDescItemPed);
            }
        }
        [Ignore]
        public decimal ValorDesconto => System.Math.Round(this.Quantidade * this.PrUnitario * (this.PercDesconto / 100), 2);
        [Ignore]
        public decimal ValorTotal
        {
            // The product part is rounded to two places before accompaniments are added: 4 × 2.50
            // at 10% plus 3.00 gives 12.00.
            get => System.Math.Round(this.Quantidade * this.PrUnitario * (decimal.One - (this.PercDesconto / 100)), 2) + this.ValorAcompanhamentos;
            set
            {
                // The steps run in order: undo an earlier price rise, raise the price for a larger
                // total, or turn the total into a discount. Each comparison and derived value uses
                // quantity, price and discount, without ValorAcompanhamentos.
                if (value <= _prUnitarioOriginal * this.Quantidade && _prUnitarioOriginal != this.PrUnitario)
                {
                    this._prUnitario = _prUnitarioOriginal ?? decimal.Zero;
                    RaisePropertyChanged(() => this.PrUnitario);
                }

                // A total above the unrounded net sets the price to total divided by quantity at
                // four decimals, clears the discount and returns: 12 for 4 units at 2.50 gives
                // 3.0000.
                if (this.Quantidade != decimal.Zero && value > (this.Quantidade * this.PrUnitario) * (decimal.One - (this.PercDesconto / 100)))
                {
                    this._prUnitario = System.Math.Round(value / this.Quantidade, 4);
                    this._percDesconto = decimal.Zero;
                    this._vlDesconto = decimal.Zero;

                    RaisePropertyChanged(() => this.PrUnitario);
                    RaisePropertyChanged(() => this.PercDesconto);
                    RaisePropertyChanged(() => this.VlDescItemPed);

                    return;
                }

                // Zero quantity or price gives no base for a percentage, so the discount is
                // cleared.
                if (this.Quantidade == decimal.Zero || this.PrUnitario == decimal.Zero)
                {
                    this._percDesconto = decimal.Zero;
                    this._vlDesconto = decimal.Zero;
                }
                else
                {
                    // After the 3.0000 case, a total of 9 first restores 2.50 above, then yields
                    // 10.0000% and an amount of 1.00.
                    this._percDesconto = System.Math.Round((decimal)100 - value / (this.Quantidade * this.PrUnitario) * (decimal)100, 4);
                    this._vlDesconto = System.Math.Round(this.Quantidade * this.PrUnitario * (this._percDesconto / 100), 2);
                }

                RaisePropertyChanged(() => this.PercDesconto);
                RaisePropertyChanged(() => this.VlDescItemPed);
            }
        }

        [Ignore]
        public string CodigoProduto => this.Produto == null ? "Sem produto vinculado" : this.Produto.Codigo;
        [Ignore]
        public string NomeProduto
        {
            get
            {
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
        public bool TemModoPreparo
        {
            get
            {
                return !string.IsNullOrEmpty(ModoPreparo);
            }
        }
        [Ignore]
        public string CodigoProdutoAux { get; set; }
        [Ignore]
        public string DescricaoProdutoAux { get; set; }
        [Ignore]
        public decimal PrUltimoPedido { get; set; }
        [Ignore]
        public string ValorQtdCaixa
        {
            get
            {
                // Empty without a product or for a pack of one or less. Otherwise the price is
                // split per unit and shown in Brazilian format: 2500 for a pack of 2 gives R$
                // 1.250,00. Quantity does not enter.
                if (Produto == null || Produto.QtdCaixa <= 1)
                    return string.Empty;
                else
                    return string.Format("Qtd Caixa: {0} - Pr Unidade: R$ {1}", Produto.QtdCaixa, decimal.Round(this.PrUnitario / Produto.QtdCaixa, 2).ToString("###,###,##0.00", new CultureInfo("pt-BR")));
            }
        }
        [Ignore]
        public bool ExibeValorQtdCaixa
        {
            get
            {
                return !string.IsNullOrEmpty(ValorQtdCaixa);
            }
        }

        public Task AdicionarAcompanhamento(Produto produto, decimal qtdProduto, bool obrigatorio, decimal quantidadeMaxima, decimal quantidadeMinima, string observacao, int cdAcompanhamento)
        {
            // Creates the list on first use, then appends an entry that copies both item keys as
            // they are at call time and takes the product's description and sale price (0 when
            // produto is null). The limits are only stored on the entry. ValorAcompanhamentos and
            // ValorTotal are not touched, and the method finishes synchronously.
            ItemAcompanhamentos = ItemAcompanhamentos ?? new MvxObservableCollection<ItemAcompanhamento>();
            ItemAcompanhamentos.Add(new ItemAcompanhamento
            {
                CdAcompanhamento = cdAcompanhamento,
                CdItemPedidoInterno = CdItemPedidoInterno,
                CdItemPedidoExterno = CdItemPedidoExterno,
                Descricao = produto?.Descricao,
                Valor = produto?.PrVenda ?? 0,
                Produto = produto,
                QuantidadeProduto = qtdProduto,
                Obrigatorio = obrigatorio,
                QuantidadeMaxima = quantidadeMaxima,
                QuantidadeMinima = quantidadeMinima,
                Observacao = observacao,
                ItemPedido = this
            });
            return Task.CompletedTask;
        }
    }
}
