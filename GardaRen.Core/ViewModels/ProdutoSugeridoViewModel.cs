/*
 * Loads suggested products for an order and lets the user add them to it. Inicio stores the order
 * and the two parent view models, then fills the suggestion list through BuscaProdutosSugeridos.
 * AdicionarProdutoSugerido checks quantity, price and, when enabled, stock. It then calls
 * InserirProduto, directly or after a confirmation when the product is already in the order.
 * InserirProduto saves the order and the item, then pushes the updated item list back to both
 * parents and to Global.ItensPedido. The back and exit handlers ask for confirmation, with wording
 * that depends on whether the order is a purchase order, an exchange or a quote.
 */
using Acr.UserDialogs;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GardaRen.Core.ViewModels
{
    /// <summary>
    /// The Pedido held here is the same instance the parents use, so changes to its item list show
    /// up in them. Inicio must run before any insert, because InserirProduto uses the parent
    /// references it sets.
    /// </summary>
    public class ProdutoSugeridoViewModel : BaseViewModel<Pedido>
    {
        private readonly IDataService<Pedido> _dataServicePedido;
        private readonly IDataService<ItemPedido> _dataServiceItemPedido;
        private readonly IDataService<Produto> _dataServiceProduto;
        private readonly IDataService<Configuracao> _dataServiceConfiguracao;
        private IDialogService _dialogService;
        private IUserDialogs _userDialogs;
        private ItensPedidoViewModel _parentItensPedido;
        private PedidoViewModel _parentPedido;
        private MvxObservableCollection<ItemProdutoSugeridoWrapper> _itemProdutoSugeridoList;

        /// <summary>
        /// Alias for Pedido1; both names read and write the same auto-property.
        /// </summary>
        public Pedido Pedido
        {
            get
            {
                return Pedido1;
            }
            set
            {
                Pedido1 = value;
            }
        }

        public Pedido Pedido1 { get; set; }

        /// <summary>
        /// The setter raises the change notification so bound views switch to a replacement
        /// collection, as happens at the start of every reload.
        /// </summary>
        public MvxObservableCollection<ItemProdutoSugeridoWrapper> ItemProdutoSugeridoList
        {
            get
            {
                return _itemProdutoSugeridoList;
            }
            set
            {
                _itemProdutoSugeridoList = value;
                RaisePropertyChanged(() => ItemProdutoSugeridoList);
            }
        }

        /// <summary>
        /// Because this method is async void, callers cannot await it, and the suggestion list may
        /// still be filling after it returns.
        /// </summary>
        public async void Inicio(Pedido pedido, MvxObservableCollection<ItemPedido> itensPedido, PedidoViewModel parentPedido, ItensPedidoViewModel parentItensPedido)
        {
            Pedido1 = pedido;
            _parentItensPedido = parentItensPedido;
            _parentPedido = parentPedido;
            await BuscaProdutosSugeridos();
        }

        public ProdutoSugeridoViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService, IUserDialogs userDialogs, IMvxNavigationService navigationService)
          : base(navigationService)
        {
            _dataServicePedido = dataServiceFactory.CreateFactory<Pedido>();
            _dataServiceItemPedido = dataServiceFactory.CreateFactory<ItemPedido>();
            _dataServiceProduto = dataServiceFactory.CreateFactory<Produto>();
            _dataServiceConfiguracao = dataServiceFactory.CreateFactory<Configuracao>();
            _dialogService = dialogService;
            _userDialogs = userDialogs;
        }

        /// <summary>
        /// Sets the list name. The default is "pedido". An exchange uses "orçamento" or "troca",
        /// depending on Global.ExibeOrcamento, and a purchase order overrides both. For example, an
        /// exchange with ExibeOrcamento false gives "Deseja voltar para a lista de trocas?".
        /// </summary>
        public override void VoltarPressionado()
        {
            string lista = "pedido";

            if (Pedido.TrocaAtiva)
                lista = Global.ExibeOrcamento ? "orçamento" : "troca";

            if (Pedido.OrdemCompraAtiva)
                lista = "ordens de compra";

            // VoltarParaLista is passed as the dialog's callback.
            _dialogService.Alert("Quaisquer alterações não salvas serão perdidas.", $"Deseja voltar para a lista de {lista}s?", "Sim", "Não", VoltarParaLista);
        }

        /// <summary>
        /// Uses the same precedence as VoltarPressionado: purchase order first, then exchange or
        /// quote. The user's yes/no answer is returned as the permission to leave.
        /// </summary>
        public override async Task<bool> PermiteSair()
        {
            string mensagemSaida = Pedido.TrocaAtiva && Global.ExibeOrcamento ? "Deseja sair do orçamento?" : "Deseja sair do pedido?";

            if (Pedido.TrocaAtiva && !Global.ExibeOrcamento)
                mensagemSaida = "Deseja sair da troca?";

            if (Pedido.OrdemCompraAtiva)
                mensagemSaida = "Deseja sair da ordem de compra?";

            return await _userDialogs.ConfirmAsync(new ConfirmConfig
            {
                CancelText = "Não",
                OkText = "Sim",
                Message = "Quaisquer alterações não salvas serão perdidas.",
                Title = mensagemSaida
            });
        }

        /// <summary>
        /// Navigates to the list with a fresh Pedido that carries only the mode flags, date range,
        /// person search text and observation flag of the current order.
        /// </summary>
        private void VoltarParaLista(object obj)
        {
            Global.OrigemPedido = true;
            NavigationService.Navigate<PedidoListViewModel, Pedido>(new Pedido
            {
                TrocaAtiva = Pedido1.TrocaAtiva,
                OrdemCompraAtiva = Pedido1.OrdemCompraAtiva,
                DataInicioString = Pedido1.DataInicioString,
                DataFimString = Pedido1.DataFimString,
                DescricaoPesquisaPessoa = Pedido1.DescricaoPesquisaPessoa,
                ObsClienteJaInformada = Pedido1.ObsClienteJaInformada
            });
        }


        /// <summary>
        /// Rebuilds the list from scratch. When there is no order, no items, or Situacao is not 5,
        /// the list stays empty. First() throws if the Configuracao table has no rows.
        /// </summary>
        private async Task BuscaProdutosSugeridos()
        {
            ItemProdutoSugeridoList = new MvxObservableCollection<ItemProdutoSugeridoWrapper>();

            if (Pedido == null || Pedido.ItemPedidoList == null || Pedido.ItemPedidoList.Count == 0) return;

            if (Pedido.Situacao != 5) return;

            var config = (await _dataServiceConfiguracao.Query<Configuracao>("SELECT * FROM Configuracao")).ToList().First();

            try
            {
                //busca produtos sugeridos 
                IList<ProdutoSugeridoVendaDTO> drProds = await ProdutoSugeridoVenda.ListaProdutosSugeridos(Pedido.ItemPedidoList.Select(s => s.CdProduto.ToString()).Distinct().ToList(), config, Pedido.CdEmpresa, _dataServiceItemPedido);

                if (drProds != null && drProds.Count > 0)
                {
                    foreach (ProdutoSugeridoVendaDTO prodSugerido in drProds)
                    {
                        ItemPedido item = new ItemPedido();
                        // A suggestion is matched by its comparison code against CdProdutoExterno,
                        // and suggestions with no matching local product are skipped.
                        item.Produto = await _dataServiceProduto.Get(g => g.CdProdutoExterno == prodSugerido.CdProdutoComparacao);
                        if (item.Produto == null)
                            continue;
                        item.PrUltimoPedido = item.PrUnitario;

                        // Suggested items are priced at the product's PrPraticado.
                        item.PrUnitario = item.Produto.PrPraticado;

                        ItemProdutoSugeridoList.Add(new ItemProdutoSugeridoWrapper(item, this, _dialogService));
                    }
                }

                // The list is also stored on the order, and the order raises its own notification
                // so views bound to Pedido refresh.
                Pedido.ItemProdutoSugeridoList = ItemProdutoSugeridoList;
                Pedido.RaisePropertyChanged("ItemProdutoSugeridoList");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Each check that fails shows an alert and returns without saving. Quantity and unit price
        /// must both lie strictly between 0 and 99999999. Any exception is caught and its message
        /// shown in an alert.
        /// </summary>
        public async Task AdicionarProdutoSugerido(ItemPedido itemSugerido)
        {
            try
            {
                if (itemSugerido.Quantidade <= 0)
                {
                    _dialogService.Alert("É necessário informar uma quantidade maior que zero.", "Quantidade inválida", "Ok");
                    return;
                }
                if (itemSugerido.Quantidade >= 99999999)
                {
                    _dialogService.Alert("Verifique a quantidade informada", "Quantidade inválida", "Ok");
                    return;
                }

                if (itemSugerido.PrUnitario <= 0)
                {
                    _dialogService.Alert("É necessário informar um preço unitário maior que zero.", "Preço unitário inválido", "Ok");
                    return;
                }
                if (itemSugerido.PrUnitario >= 99999999)
                {
                    _dialogService.Alert("Verifique o preço unitário informado", "Preço unitário inválido", "Ok");
                    return;
                }

                //Valida o Estoque caso exista o controle.
                if (!Pedido.OrdemCompra && Global.NaoPermitirNegativarPedido)
                {
                    // Stock is checked only when the order is not a purchase order and
                    // Global.NaoPermitirNegativarPedido is set. The query sums this product's
                    // quantity across other orders with Situacao above 4, excluding the current
                    // order; with no rows the SUM is null and counts as 0.
                    Scalar qtdSaldoPedidos = (await _dataServiceProduto.Query<Scalar>(@"
                                SELECT SUM(ip.Quantidade) AS ColDecimal 
                                FROM ItemPedido ip 
                                INNER JOIN pedido p ON p.CdPedidoInterno = ip.CdPedido AND p.Situacao > 4 AND p.CdPedidoInterno <> ?
                                WHERE ip.CdProduto = ?", Pedido.CdPedidoInterno, itemSugerido.Produto.CdProdutoExterno)).FirstOrDefault();
                    // The requested quantity, the other orders' total and the quantity already in
                    // this order must not exceed QuantidadeEstoque. Example: stock 10, other
                    // orders 6, this order 3, adding 2 gives 11, which is rejected.
                    if ((itemSugerido.Quantidade + (qtdSaldoPedidos?.ColDecimal ?? 0) + (Pedido.ItemPedidoList?.Where(w => w.CdProduto == itemSugerido.Produto.CdProdutoExterno).Sum(s => s.Quantidade) ?? 0)) > itemSugerido.Produto.QuantidadeEstoque)
                    {
                        _dialogService.Alert("O produto não possui saldo em estoque suficiente.\nEstoque: " + itemSugerido.Produto.QuantidadeEstoque, "Estoque insuficiente", "Ok");
                        return;
                    }
                }

                if (Pedido.ItemPedidoList == null)
                    Pedido.ItemPedidoList = new MvxObservableCollection<ItemPedido>();

                // The duplicate test uses the same product key that InserirProduto uses to find
                // the line to merge into.
                var itemJaNoPedido = Pedido.ItemPedidoList.Any(a => a.CdProduto == itemSugerido.Produto.CdProdutoExterno);

                // For a duplicate, the insert runs only from the dialog's confirm callback, and
                // cancelling shows a toast. Otherwise the insert is awaited directly.
                if (itemJaNoPedido)
                    _dialogService.Alert("Esse produto já está no pedido e sua quantidade será somada ao produto já inserido.", "Adicionar produto?", "Ok", "Cancelar", async o => await InserirProduto(itemSugerido), CancelarEvento);
                else
                    await InserirProduto(itemSugerido);
            }
            catch (Exception ex)
            {
                _dialogService.Alert(ex.Message, "Problemas ao inserir o item", "OK");
            }
        }


        private void CancelarEvento(object obj)
        {
            _dialogService.ShortToastAlert("Ação cancelada");
        }

        /// <summary>
        /// The order is saved before the item. A new order (CdPedidoInterno 0) is inserted. An
        /// existing one gets DtPedido set to now if it was never set, and is then updated.
        /// </summary>
        private async Task InserirProduto(ItemPedido itemSugerido)
        {
            if (Pedido.CdPedidoInterno == 0)
            {
                await _dataServicePedido.Insert(Pedido);
            }
            else
            {
                if (Pedido.DtPedido == DateTime.MinValue)
                    Pedido.DtPedido = DateTime.Now;
                else
                    Pedido.DtPedido = Pedido.DtPedido;

                await _dataServicePedido.Update(Pedido);
            }

            // Merging into an existing line adds the quantity and replaces the price and discount.
            // For example, 3 already ordered plus 2 suggested becomes 5 at the suggested price.
            ItemPedido itemPedido = Pedido.ItemPedidoList.FirstOrDefault(f => f.CdProduto == itemSugerido.Produto.CdProdutoExterno);

            if (itemPedido != null)
            {
                itemPedido.Quantidade += itemSugerido.Quantidade;
                itemPedido.PrUnitario = itemSugerido.PrUnitario;
                itemPedido.PercDesconto = itemSugerido.PercDesconto;
                await _dataServiceItemPedido.Update(itemPedido);
            }
            else
            {
                // A new line starts with zero item ids, copies the suggestion's values, takes its
                // order codes from Pedido, and reloads the product by code.
                ItemPedido novoItem = new ItemPedido
                {
                    CdFuncionario = itemSugerido.CdFuncionario,
                    CdFuncionarioExclusao = itemSugerido.CdFuncionarioExclusao,
                    CdItemPedidoExterno = 0,
                    CdItemPedidoInterno = 0,
                    CdPedido = Pedido.CdPedidoInterno,
                    CdPedidoExterno = Pedido.CdPedidoExterno,
                    CdTabelaPrecoProduto = itemSugerido.CdTabelaPrecoProduto,
                    Observacao = itemSugerido.Observacao,
                    Pedido = Pedido,
                    PercDesconto = itemSugerido.PercDesconto,
                    PrUnitario = itemSugerido.PrUnitario,
                    Quantidade = itemSugerido.Quantidade,
                    Saldo = itemSugerido.Saldo,
                    ValorTotal = itemSugerido.ValorTotal,
                    VlDescItemPed = itemSugerido.VlDescItemPed,
                    Produto = await _dataServiceProduto.Get(itemSugerido.Produto.CdProdutoExterno)
                };

                // CdProduto comes from the reloaded product, which keeps it consistent with the
                // key used by the duplicate and merge lookups.
                novoItem.CdProduto = novoItem.Produto.CdProdutoExterno;

                Pedido.ItemPedidoList.Add(novoItem);
                await _dataServiceItemPedido.Insert(novoItem);
            }

            // Both parents get the updated list. Global.ItensPedido receives a new List holding
            // the same item objects.
            _parentPedido.ItemPedidoList = Pedido.ItemPedidoList;
            _parentItensPedido.Inicio(Pedido, Pedido.ItemPedidoList);

            Global.ItensPedido = new List<ItemPedido>(Pedido.ItemPedidoList);

            _dialogService.ShortToastAlert("Produto inserido");
        }
    }
}
