/*
 * Wraps one Produto as a row of the internal-order product list, combining two ways to add it. The
 * first way mirrors quantity and price edits into the parent's ProdutoAdicionadoLista through a
 * PropertyChanged handler, with stock and zero-price checks. The second, AddProdutoDireto, turns
 * the current quantity straight into an ItemPedido. Before adding, it opens the accompaniment
 * screen when the product has accompaniments or preparation modes. It then appends the item to the
 * parent's direct list and to the order, and finally resets the row quantity.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using GardaRen.Core.Helpers;
using GardaRen.Core.ViewModels;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace GardaRen.Core
{
    public class ProdutoPedidoInternoWrapper
    {
        Produto _produto;
        Pedido _pedido;
        ProdutoListaAdicaoPedidoInternoViewModel _parent;
        IDialogService _dialogService;
        IMvxNavigationService _navigationService;
        /// <summary>
        /// Data services built from the factory in the constructor; the Acompanhamento and
        /// ModoPreparo ones are queried in DoAddProdutoDireto to decide whether the accompaniment
        /// screen is needed.
        /// </summary>
        IDataService<Acompanhamento> _dataServiceAcompanhamento;
        IDataService<ModoPreparo> _dataServiceModoPreparo;
        IDataService<ItemAcompanhamento> _dataServiceItemAcompanhamento;
        IDataService<ItemPedido> _dataServiceItemPedido;

        public ProdutoPedidoInternoWrapper(Produto item, ProdutoListaAdicaoPedidoInternoViewModel parent,
            Pedido pedido, IDialogService dialogService, IDataServiceFactory dataServiceFactory, IMvxNavigationService navigationService)
        {
            _produto = item;
            _pedido = pedido;
            _parent = parent;
            _dialogService = dialogService;
            _navigationService = navigationService;
            _dataServiceAcompanhamento = dataServiceFactory.CreateFactory<Acompanhamento>();
            _dataServiceItemAcompanhamento = dataServiceFactory.CreateFactory<ItemAcompanhamento>();
            _dataServiceItemPedido = dataServiceFactory.CreateFactory<ItemPedido>();
            _dataServiceModoPreparo = dataServiceFactory.CreateFactory<ModoPreparo>();
            _produto.PropertyChanged += _produto_PropertyChanged;
        }

        private void _produto_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "QuantidadePedido")
            {
                if (Produto.QuantidadePedido == 0)
                {
                    // Matching is by CdProdutoExterno with SingleOrDefault, which throws if two
                    // entries share a code; adding only happens when no match exists.
                    var removeProduto = _parent.ProdutoAdicionadoLista.SingleOrDefault(s => s.CdProdutoExterno == Produto.CdProdutoExterno);
                    if (removeProduto != null)
                        _parent.ProdutoAdicionadoLista.Remove(removeProduto);
                }
                else if ((Global.NaoPermitirNegativarPedido) && Produto.QuantidadePedido > 0 && Produto.QuantidadePedido > Produto.QuantidadeEstoque)
                {
                    string alerta = $"O estoque seria negativado, a quantidade em estoque é de {Produto.QuantidadeEstoque}.\nA quantidade de pedido para este produto foi zerada.";
                    _dialogService.Alert(alerta, "Não permitido", "Ok");
                    // Setting zero re-enters the handler if the setter raises PropertyChanged, and
                    // that pass removes any list entry.
                    Produto.QuantidadePedido = 0;
                    _parent.RaisePropertyChanged(() => _parent.TotalPedido);
                    return;
                }
                else
                {
                    if (Produto.PrVendaPedidoAdicao == 0)
                    {
                        string alerta = "O preço do produto deve ser maior que 0 para adicionar.";
                        _dialogService.Alert(alerta, "Não permitido", "Ok");
                        Produto.QuantidadePedido = 0;
                        _parent.RaisePropertyChanged(() => _parent.TotalPedido);
                        return;
                    }

                    var contieneProdutoCarrinho = _parent.ProdutoAdicionadoLista.SingleOrDefault(s => s.CdProdutoExterno == Produto.CdProdutoExterno);
                    if (contieneProdutoCarrinho != null)
                    {
                        // An existing entry receives the current price and quantity; otherwise the
                        // Produto itself is added with its order price set.
                        contieneProdutoCarrinho.PrVendaPedido = Produto.PrVendaPedidoAdicao;
                        contieneProdutoCarrinho.QuantidadePedido = Produto.QuantidadePedido;
                    }
                    else
                    {
                        Produto.PrVendaPedido = Produto.PrVendaPedidoAdicao;
                        _parent.ProdutoAdicionadoLista.Add(Produto);
                    }
                }

                _parent.RaisePropertyChanged(() => _parent.TotalPedido);
            }
            if (e.PropertyName == "PrVendaPedidoAdicao")
            {
                // A price change is copied to the list entry only when the product has a positive
                // quantity and is already listed; a zero price is not checked here.
                if (Produto.QuantidadePedido > 0)
                {
                    var contieneProdutoCarrinho = _parent.ProdutoAdicionadoLista.SingleOrDefault(s => s.CdProdutoExterno == Produto.CdProdutoExterno);
                    if (contieneProdutoCarrinho != null)
                        contieneProdutoCarrinho.PrVendaPedido = Produto.PrVendaPedidoAdicao;
                }

                _parent.RaisePropertyChanged(() => _parent.TotalPedido);
            }
        }

        public IMvxCommand SomaClick => new MvxCommand<ProdutoPedidoInternoWrapper>(DoSomaClick);

        void DoSomaClick(ProdutoPedidoInternoWrapper obj)
        {
            Produto.QuantidadePedido += 1;
        }

        public IMvxCommand SubtraiClick => new MvxCommand<ProdutoPedidoInternoWrapper>(DoSubtraiClick);
        void DoSubtraiClick(ProdutoPedidoInternoWrapper obj)
        {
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

        public Produto Produto => _produto;

        public IMvxCommand AddProdutoDireto => new MvxCommand(async () => await DoAddProdutoDireto());

        public async Task DoAddProdutoDireto()
        {
            // Zero quantity is refused, since the item's Quantidade and Saldo both come from it.
            if (Produto.QuantidadePedido == 0)
            {
                _dialogService.Alert($"Informe uma quantidade maior do que zero para inserir.", "Quantidade inválida", "Ok");
                return;
            }

            // The unit price is taken from PrPraticado, and Saldo starts equal to the ordered
            // quantity.
            var itemNovo = new ItemPedido
            {
                CdPedido = _pedido.CdPedidoInterno,
                CdProduto = Produto.CdProdutoExterno,
                Produto = Produto,
                PrUnitario = Produto.PrPraticado,
                Quantidade = Produto.QuantidadePedido,
                Saldo = Produto.QuantidadePedido,
                Observacao = Produto.ObservacaoItemAdicao,
                CdFuncionario = Global.Vendedor.CdFuncionario
            };

            var acompanhamentos = await _dataServiceAcompanhamento.Get<List<Acompanhamento>>(g => g.CdProdutoExterno == Produto.CdProdutoExterno);
            var modoPreparo = await _dataServiceModoPreparo.Get<List<ModoPreparo>>(g => g.CdProdutoExterno == Produto.CdProdutoExterno);
            // The accompaniment screen opens only when the product has at least one accompaniment
            // or preparation mode; null results count as none.
            if ((acompanhamentos != null && acompanhamentos.Count > 0) || (modoPreparo != null && modoPreparo.Count > 0))
            {
                var navegacaoAcompanhamento = new Acompanhamento
                {                    
                    ItemPedido = itemNovo
                };

                //Navegar para tela de acompanhamento
                var retorno = await _navigationService.Navigate<AcompanhamentoViewModel, Acompanhamento, bool>(navegacaoAcompanhamento);
                // Navigate awaits the screen's bool result; false leaves the item out of the order
                // entirely.
                if (!retorno) //Se retornou false ele cancelou
                    return;
                

                if (itemNovo.ItemAcompanhamentos != null)
                {
                    // The accompaniment screen fills ItemAcompanhamentos, and the raised
                    // notifications refresh views bound to the item and to each accompaniment's
                    // description and value.
                    itemNovo.RaiseAllPropertiesChanged();
                    foreach (var item in itemNovo.ItemAcompanhamentos)
                    {
                        item.Acompanhamento.RaisePropertyChanged("Descricao");
                        item.Acompanhamento.RaisePropertyChanged("Valor");
                    }

                    // Each accompaniment value is multiplied by the item quantity. Example: values
                    // 2.50 and 1.00 with quantity 3 give 7.50 + 3.00 = 10.50.
                    itemNovo.ValorAcompanhamentos = itemNovo.ItemAcompanhamentos.Sum(s => (s.Valor * itemNovo.Quantidade));
                }
            }            

            _parent.ItensPedidoAdicionadosDireto.Add(itemNovo);

            _pedido.ItemPedidoList.Add(itemNovo);
            // Global.ItensPedido receives a new list built by ToList, so later changes to
            // ItemPedidoList are not reflected in it.
            Global.ItensPedido = _pedido.ItemPedidoList.ToList();
            // Resetting the quantity clears the row for the next entry and, through the handler,
            // drops the product from ProdutoAdicionadoLista.
            Produto.QuantidadePedido = 0;
            _dialogService.ShortToastAlert("Produto inserido");
        }
    }
}
