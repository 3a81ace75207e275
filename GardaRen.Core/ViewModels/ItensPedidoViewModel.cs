/*
 * Drives the items tab of an order. Inicio takes the order and its item list and reads the first
 * Configuracao row to set AplicarIndice and the EAN display flag. For each item it then sums the
 * quantities of the same product found in other orders with Situacao above 4. Each item is wrapped
 * together with that sum, and the wrapped list is published through ItemPedidoList. The back and
 * exit prompts word themselves from the order's TrocaAtiva and OrdemCompraAtiva flags and
 * Global.ExibeOrcamento. Going back opens the order list with a fresh Pedido that carries only the
 * search filters.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class ItensPedidoViewModel : BaseViewModel<Pedido>
    {
        private readonly IDataService<ItemPedido> _dataService;
        private IDialogService _dialogService;
        private IMvxNavigationService _navigationService;
        private readonly IDataService<Configuracao> _dataServiceConfiguracao;
        private Pedido _pedido;
        private ListItem _selectedItem;
        private bool __aplicarIndice;
        private MvxObservableCollection<ItemPedidoWrapper> _itemPedidoList;
        private IUserDialogs _userDialogs;

        public ListItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                RaisePropertyChanged(() => SelectedItem);
            }
        }

        public bool AplicarIndice
        {
            get => __aplicarIndice;

            set => RaiseAndSetIfChanged(ref __aplicarIndice, value);
        }

        /// <summary>
        /// Being async void, callers cannot await this, and any exception, including one from a
        /// null argument, is swallowed, which leaves ItemPedidoList unchanged. The loading dialog
        /// is shown only for a saved order (CdPedidoInterno &gt; 0), but it is hidden in the
        /// finally block on every path.
        /// </summary>
        public async void Inicio(Pedido pedido, MvxObservableCollection<ItemPedido> itensPedido)
        {
            try
            {
                if (pedido != null && pedido.CdPedidoInterno > 0)
                {
                    _userDialogs.Loading("Aguarde, carregando itens!");
                }

                // Only the first configuration row counts; with no rows, config is null and both
                // flags fall back to false.
                var listConfigs = (await _dataServiceConfiguracao.Query<Configuracao>("SELECT * FROM Configuracao")).ToList();
                var config = listConfigs != null ? listConfigs.FirstOrDefault() : null;
                AplicarIndice = config?.AplicarIndiceCondicaoPedido ?? false;

                _pedido = pedido;

                var listaAux = new MvxObservableCollection<ItemPedidoWrapper>();
                foreach (var item in itensPedido)
                {
                    // This sets the flag on the item's Produto object itself, so anything else
                    // holding that Produto sees the change.
                    item.Produto.ExibirEanTrib = config?.ExibirEanTribAndroid ?? false;

                    // The first parameter excludes the current order and the second matches
                    // ip.CdProduto against the product's CdProdutoExterno. For example, other
                    // orders with Situacao 5 holding 2 and 3 units give 5.
                    var sqlEstoque = @"SELECT SUM(ip.Quantidade) AS ColDecimal 
                                FROM ItemPedido ip 
                                INNER JOIN Pedido p ON p.CdPedidoInterno = ip.CdPedido AND p.Situacao > 4 AND p.CdPedidoInterno <> ?
                                WHERE ip.CdProduto = ?";

                    // When no row matches, SUM yields null, and the ?? below turns it into 0.
                    var estoque = (await _dataService.Query<Helpers.Scalar>(sqlEstoque, new object[] { _pedido.CdPedidoInterno, item.Produto.CdProdutoExterno })).FirstOrDefault();
                    listaAux.Add(new ItemPedidoWrapper(item, this, _dialogService, estoque?.ColDecimal ?? 0));
                }

                // The 800 ms pause runs before publishing, so the list appears only after the
                // delay.
                await Task.Delay(800);

                // Assigning a whole new collection raises a single change notification instead of
                // one per added item.
                ItemPedidoList = listaAux;
            }
            catch (Exception)
            {
                //ignore
            }
            finally
            {
                _userDialogs.Loading().Hide();
            }
        }

        public ItensPedidoViewModel(IDataServiceFactory dataServiceFactory,
                                    IDialogService dialogService,
                                    IUserDialogs userDialogs,
                                    IMvxNavigationService navigationService) : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<ItemPedido>();
            _dataServiceConfiguracao = dataServiceFactory.CreateFactory<Configuracao>();
            _dialogService = dialogService;
            _userDialogs = userDialogs;
            _navigationService = navigationService;
        }

        public Pedido Pedido
        {
            get => _pedido;
            set => _pedido = value;
        }

        public MvxObservableCollection<ItemPedidoWrapper> ItemPedidoList
        {
            get => _itemPedidoList;
            set
            {
                _itemPedidoList = value;
                RaisePropertyChanged(() => ItemPedidoList);
            }
        }

        /// <summary>
        /// Only items with a positive internal id are deleted from storage. The Delete call is not
        /// awaited, and the item stays in ItemPedidoList.
        /// </summary>
        public void ExcluirItem(ItemPedido item)
        {
            if (item != null && item.CdItemPedidoInterno > 0)
            {
                _dataService.Delete(item);
            }
        }

        public async Task AlterarDescricaoProduto(ItemPedido item)
        {
            await _navigationService.Navigate<EditTextPedidoViewModel, ItemPedido>(item);
        }

        public override void VoltarPressionado()
        {
            // An active exchange reads as "orçamento" when Global.ExibeOrcamento is set and as
            // "troca" otherwise, and an active purchase order overrides both. For a plain
            // exchange, the title becomes "Deseja voltar para a lista de trocas?".
            var txt = Pedido.TrocaAtiva && Global.ExibeOrcamento ? "orçamento" : "pedido";
            if (Pedido.TrocaAtiva && !Global.ExibeOrcamento)
            {
                txt = "troca";
            }

            if (Pedido.OrdemCompraAtiva)
            {
                txt = "ordens de compra";
            }

            _dialogService.Alert("Quaisquer alterações não salvas serão perdidas.",
                                 $"Deseja voltar para a lista de {txt}s?",
                                 "Sim",
                                 "Não",
                                 VoltarParaLista);
        }
        public override async Task<bool> PermiteSair()
        {
            var txt = Pedido.TrocaAtiva && Global.ExibeOrcamento ? "Deseja sair do orçamento?" : "Deseja sair do pedido?";
            if (Pedido.TrocaAtiva && !Global.ExibeOrcamento)
            {
                txt = "Deseja sair da troca?";
            }

            if (Pedido.OrdemCompraAtiva)
            {
                txt = "Deseja sair da ordem de compra?";
            }

            return await _userDialogs.ConfirmAsync(new ConfirmConfig
            {
                CancelText = "Não",
                OkText = "Sim",
                Message = "Quaisquer alterações não salvas serão perdidas.",
                Title = txt
            });
        }

        /// <summary>
        /// Global.OrigemPedido is set before navigating, and the new Pedido copies only the mode
        /// flags and search filters so the list can restore them.
        /// </summary>
        private void VoltarParaLista(object obj)
        {
            Global.OrigemPedido = true;
            NavigationService.Navigate<PedidoListViewModel, Pedido>(new Pedido
            {
                TrocaAtiva = _pedido.TrocaAtiva,
                OrdemCompraAtiva = _pedido.OrdemCompraAtiva,
                DataInicioString = _pedido.DataInicioString,
                DataFimString = _pedido.DataFimString,
                DescricaoPesquisaPessoa = _pedido.DescricaoPesquisaPessoa,
                ObsClienteJaInformada = _pedido.ObsClienteJaInformada,
            });
        }
    }
}
