/*
 * Backs the screen listing the product items (ItemOrdemServico) of one service order. Inicio runs
 * one query per item for the total quantity of the same product held in other orders, passes that
 * total to an ItemOrdemServicoWrapper, and publishes the list after a delay. Deletion, back and
 * exit confirmations follow the same rules as the detail-item screen. AlterarDescricaoProduto
 * opens a text editor for one item.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class ItensOrdemServicoViewModel : BaseViewModel<OrdemServico>
    {

        #region Fields
        /// <summary>
        /// Also used in Inicio to run raw SQL through Query.
        /// </summary>
        private readonly IDataService<ItemOrdemServico> _dataService;

        private readonly IDialogService _dialogService;

        private readonly IUserDialogs _userDialogs;

        private readonly IMvxNavigationService _navigationService;

        private ListItem _selectedItem;

        private MvxObservableCollection<ItemOrdemServicoWrapper> _itemOrdemServicoList;
        #endregion

        #region Properties

        public OrdemServico OrdemServico { get; set; }

        public MvxObservableCollection<ItemOrdemServicoWrapper> ItemOrdemServicoList
        {
            get => _itemOrdemServicoList;
            set
            {
                _itemOrdemServicoList = value;
                RaisePropertyChanged(() => ItemOrdemServicoList);
            }
        }

        public ListItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                RaisePropertyChanged(() => SelectedItem);
            }
        }

        #endregion

        #region Inicializador

        public async void Inicio(OrdemServico ordemServico, MvxObservableCollection<ItemOrdemServico> itensOrdemServico)
        {
            OrdemServico = ordemServico;

            var listaAux = new MvxObservableCollection<ItemOrdemServicoWrapper>();
            // The queries run one after another, each awaited before the next item is wrapped.
            foreach (ItemOrdemServico item in itensOrdemServico)
            {
                // Busca estoque disponivel excluindo O.S. Atual
                string sQL = string.Format(@"SELECT SUM(i.Quantidade) AS ColDecimal 
                                FROM ItemOrdemServico i
                                INNER JOIN OrdemServico o ON o.CdOrdemServicoInterno = i.CdOrdemServico AND o.CdOrdemServicoInterno <> ?
                                WHERE i.CdProduto = ?");

                // The parameters bind in order. The first gets this order's internal code, so the
                // join leaves this order out; the second gets the product's external code, or 0
                // when Produto is null. If no row comes back, the wrapper gets 0. Example: product
                // 40 has quantity 2 in order 7 and 3 in order 9; with order 7 open, the total is
                // 3.
                var estoqueOS = (await _dataService.Query<Scalar>(sQL, OrdemServico.CdOrdemServicoInterno, item.Produto?.CdProdutoExterno ?? 0)).FirstOrDefault();

                listaAux.Add(new ItemOrdemServicoWrapper(item, this, _dialogService, estoqueOS?.ColDecimal ?? 0));
            }

            await Task.Delay(800); //Quando passa 300 apenas, ocorre o erro "O.S. não encontrada"

            // Assigned only after the delay, so bound views keep the previous list until then.
            ItemOrdemServicoList = listaAux;
        }
        #endregion

        #region Construtor

        public ItensOrdemServicoViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService,
            IUserDialogs userDialogs, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<ItemOrdemServico>();
            _dialogService = dialogService;
            _userDialogs = userDialogs;
            _navigationService = navigationService;
        }

        #endregion

        #region Métodos

        /// <summary>
        /// Items without a positive internal code are ignored. Local-only items (external code 0)
        /// are deleted; synced items are unlinked from the order by setting CdOrdemServico to 0 and
        /// updating them.
        /// </summary>
        public void ExcluirItem(ItemOrdemServico item)
        {
            if (item == null || item.CdItemOrdemServicoInterno <= 0)
                return;

            if (item.CdItemOrdemServicoExterno == 0)
            {
                _dataService.Delete(item);
            }
            else
            {
                item.CdOrdemServico = 0;

                _dataService.Update(item);
            }

        }

        #endregion

        #region Controle de navegação

        public override void VoltarPressionado()
        {
            _dialogService.Alert("Quaisquer alterações não salvas serão perdidas.", "Deseja voltar para a lista de O.S.?",
                "Sim", "Não",
                VoltarParaLista);
        }

        public override async Task<bool> PermiteSair()
        {
            // Returns true only when the user taps "Sim".
            return await _userDialogs.ConfirmAsync(new ConfirmConfig
            {
                CancelText = "Não",
                OkText = "Sim",
                Message = "Quaisquer alterações não salvas serão perdidas.",
                Title = "Deseja sair da O.S.?"
            });
        }

        private void VoltarParaLista(object obj)
        {
            NavigationService.Navigate<OrdemServicoListViewModel, OrdemServico>(new OrdemServico());
        }

        #endregion

        /// <summary>
        /// Only navigates, passing the item to the editor; nothing is stored here.
        /// </summary>
        public async Task AlterarDescricaoProduto(ItemOrdemServico item)
        {
            await _navigationService.Navigate<EditTextOrdemServicoViewModel, ItemOrdemServico>(item);
        }
    }
}
