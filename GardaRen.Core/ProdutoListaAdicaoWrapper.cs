/*
 * Wraps one Produto as a row of the product-adding list and keeps the parent view model's
 * ProdutoAdicionadoLista in step with the quantity and price the user types on that row. The
 * PropertyChanged handler is the centre. Quantity or price edits reach it whether they come from
 * bindings, the plus and minus commands or the price-table callback. It adds, updates or removes
 * the list entry and refreshes TotalPedido. Quantities that would push stock below zero, and zero
 * prices, are answered with an alert and a reset. Other commands open the price-table picker on a
 * short tap, preview the image, show last sales or clear the chosen price table.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using GardaRen.Core.Helpers;
using GardaRen.Core.ViewModels;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GardaRen.Core
{
    public class ProdutoWrapper
    {
        Pedido _pedido;        
        ProdutoListaAdicaoViewModel _parent;
        IDialogService _dialogService;
        /// <summary>
        /// Quantity of this product already committed in orders; it is subtracted from
        /// QuantidadeEstoque to get the stock still available.
        /// </summary>
        decimal _quantidadePedido;
        IMvxNavigationService _navigationService;
        /// <summary>
        /// Millisecond timestamp of the last TouchDown, used by DoExibeSelecaoTabelaPreco to
        /// measure tap length.
        /// </summary>
        long startClickTime = 0;

        public ProdutoWrapper(Produto item, Pedido pedido, ProdutoListaAdicaoViewModel parent, 
            IDialogService dialogService, decimal qtPedido,
            IMvxNavigationService navigationService)
        {
            Produto = item;
            _pedido = pedido;
            _parent = parent;
            _dialogService = dialogService;
            _quantidadePedido = qtPedido;
            // Subscribing here means every later change to the product's quantity or price goes
            // through _produto_PropertyChanged.
            Produto.PropertyChanged += _produto_PropertyChanged;            
            _navigationService = navigationService;
        }

        private void _produto_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Quantity changed: zero removes the product from the list, otherwise it is validated
            // and then added or updated.
            if (e.PropertyName == "QuantidadePedido")
            {
                if (Produto.QuantidadePedido == 0)
                {
                    // Entries are matched by CdProdutoExterno; SingleOrDefault throws if two
                    // entries share a code, so the add branch below only adds when no match
                    // exists.
                    var removeProduto = _parent.ProdutoAdicionadoLista.SingleOrDefault(s => s.CdProdutoExterno == Produto.CdProdutoExterno);
                    if (removeProduto != null)
                        _parent.ProdutoAdicionadoLista.Remove(removeProduto);
                }
                else if ((!_pedido.OrdemCompra) && (Global.NaoPermitirNegativarPedido) && Produto.QuantidadePedido > 0 && Produto.QuantidadePedido > (Produto.QuantidadeEstoque - _quantidadePedido))
                {
                    string alerta = $"O estoque seria negativado, a quantidade em estoque disponível é de {(Produto.QuantidadeEstoque - _quantidadePedido)}.\nDisponível: {Produto.QuantidadeEstoque} - Em pedido: {_quantidadePedido}.\nA quantidade de pedido para este produto foi zerada.";
                    _dialogService.Alert(alerta, "Não permitido", "Ok");
                    // Resetting to zero re-enters this handler if the setter raises
                    // PropertyChanged, which then takes the removal branch.
                    Produto.QuantidadePedido = 0;
                    _parent.RaisePropertyChanged(() => _parent.TotalPedido);
                    return;
                }
                else
                {
                    if (Produto.PrVendaPedidoAdicao == 0)
                    {
                        string alerta = "O preço do produto deve ser maior que 0 para adicionar.";
                        // The hint to change the price is only added when the salesperson is
                        // allowed to edit prices.
                        if (!Global.Vendedor.BloqueiaPreco)
                        {
                            alerta += " Altere o preço antes de adicionar";
                        }
                        _dialogService.Alert(alerta, "Não permitido", "Ok");
                        Produto.QuantidadePedido = 0;
                        _parent.RaisePropertyChanged(() => _parent.TotalPedido);
                        return;
                    }

                    var contieneProdutoCarrinho = _parent.ProdutoAdicionadoLista.SingleOrDefault(s => s.CdProdutoExterno == Produto.CdProdutoExterno);
                    if (contieneProdutoCarrinho != null)
                    {
                        // An entry already in the list gets the row's current price and quantity
                        // copied onto it rather than being replaced.
                        contieneProdutoCarrinho.PrVendaPedido = Produto.PrVendaPedidoAdicao;
                        contieneProdutoCarrinho.QuantidadePedido = Produto.QuantidadePedido;
                    } else
                    {
                        // New entries take their order price from PrVendaPedidoAdicao, and the
                        // Produto instance itself is what goes into the list.
                        Produto.PrVendaPedido = Produto.PrVendaPedidoAdicao;
                        _parent.ProdutoAdicionadoLista.Add(Produto);
                    }
                }

                _parent.RaisePropertyChanged(() => _parent.TotalPedido);
            }
            // Price changed: only a product already in the list with a positive quantity is
            // touched.
            if (e.PropertyName == "PrVendaPedidoAdicao")
            {
                if (Produto.QuantidadePedido > 0)
                {
                    var contieneProdutoCarrinho = _parent.ProdutoAdicionadoLista.SingleOrDefault(s => s.CdProdutoExterno == Produto.CdProdutoExterno);
                    if (contieneProdutoCarrinho != null)
                    {
                        if (Produto.PrVendaPedidoAdicao == 0)
                        {
                            string alerta = "O preço do produto deve ser maior que 0 para adicionar.";
                            _dialogService.Alert(alerta, "Não permitido", "Ok");
                            // A zero price is refused by restoring the values held on the list
                            // entry.
                            Produto.PrVendaPedidoAdicao = contieneProdutoCarrinho.PrVendaPedido;
                            Produto.PrVendaPedidoDefinido = contieneProdutoCarrinho.PrVendaPedidoAdicao;
                        }
                        else
                            contieneProdutoCarrinho.PrVendaPedido = Produto.PrVendaPedidoAdicao;
                    }
                }

                _parent.RaisePropertyChanged(() => _parent.TotalPedido);
            }
        }

        public IMvxCommand SomaClick => new MvxCommand<ProdutoWrapper>(DoSomaClick);

        void DoSomaClick(ProdutoWrapper obj)
        {
            Produto.QuantidadePedido += 1;
        }

        public IMvxCommand ExibeSelecaoTabelaPreco => new MvxCommand<EventArgs> (DoExibeSelecaoTabelaPreco);

        /// <summary>
        /// Only a short tap opens the picker. TouchDown records the time, and TouchUp within 115 ms
        /// goes on; other events stop here. Example: down at 1000 ms and up at 1080 ms gives 80, so
        /// the picker opens; up at 1200 ms gives 200, so nothing happens.
        /// </summary>
        private void DoExibeSelecaoTabelaPreco(EventArgs obj)
        {
            if (obj.TouchDown)
            {
                startClickTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                return;
            } else if (obj.TouchUp)
            {
                var timeDifference = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond - startClickTime;
                if (timeDifference > 115)
                    return;
            } else
            {
                return;
            }

            var tabelaPreco = Produto.TabelaPreco;
            // Without a chosen price table, a new one keyed only by the product code is passed so
            // the picker still knows the product.
            if (tabelaPreco == null)
                tabelaPreco = new TabelaPrecoProduto()
                {
                    CdProdutoExterno = Produto.CdProdutoExterno
                };
            // The picker reports its selection through this callback, not through a navigation
            // result.
            tabelaPreco.CallbackTabelaPrecoProduto = DoTabelaPrecoSelecionada;

            _navigationService.Navigate<TabelaPrecoProdutoViewModel, TabelaPrecoProduto>(tabelaPreco);
        }

        private void DoTabelaPrecoSelecionada(TabelaPrecoProduto tbp)
        {
            Produto.TabelaPreco = tbp;
            // Setting the price runs the PrVendaPedidoAdicao branch of the handler, so a product
            // already in the list gets the new price too.
            Produto.PrVendaPedidoAdicao = tbp.PrecoCalculado;
            Produto.RaiseAllPropertiesChanged();
        }

        public IMvxCommand SubtraiClick => new MvxCommand<ProdutoWrapper>(DoSubtraiClick);
        void DoSubtraiClick(ProdutoWrapper obj)
        {
            // Quantity never goes below zero; reaching zero removes the product through the
            // handler.
            if (Produto.QuantidadePedido > 0)
            {
                Produto.QuantidadePedido -= 1;
            }
        }

        public IMvxCommand TouchImagemPreview => new MvxCommand(DoImagemPreview);

        void DoImagemPreview()
        {
            _dialogService.AlertImagem(Produto.ImagePath);
        }

        public IMvxCommand TouchUltimasVendas => new MvxCommand(async () => await DoUltimasVendas());

        async Task DoUltimasVendas()
        {
            // The last-sales report only opens when the order has the report module enabled.
            if (!_pedido.ModuloRelPedidoTablet)
                return;

            var navigation = new RelatorioProdutoPedido()
            {
                CdPessoa = Produto.CdPessoaFiltro,
                CdProduto = Produto.CdProdutoExterno,
                CdPedido = _pedido.CdPedidoInterno
            };

            await _navigationService.Navigate<UltimasVendasViewModel, RelatorioProdutoPedido>(navigation);
        }

        public Produto Produto { get; }
        public IMvxCommand LimpaTabelaPreco => new MvxCommand<EventArgs>(DoLimpaTabelaPreco);


        public void DoLimpaTabelaPreco(EventArgs e)
        {
            Produto.TabelaPreco = null;
            // Clearing the table falls back to the product's base price PrVenda, which also
            // updates the list entry through the handler.
            Produto.PrVendaPedidoAdicao = Produto.PrVenda;
            Produto.RaiseAllPropertiesChanged();
        }
    }
}
