/*
 * Backs the screen listing the detail items of one service order (OrdemServico). Inicio wraps each
 * given item in an ItemDetalheOrdemServicoWrapper, which also receives this view model and the
 * dialog service, and publishes the list after a fixed delay. Adding and editing both open
 * AdicionarDetalheOrdemServicoViewModel, which fills the item in place; its AcaoConfirmada flag
 * then decides whether the data service stores the change. Inicio must run before
 * DoAdicionarDetalhe, which reads OrdemServico and ItemDetalheOrdemServicoList. Leaving the screen
 * asks for confirmation first.
 */
using System;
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
    public class ItensDetalheOrdemServicoViewModel : BaseViewModel<OrdemServico>
    {

        #region Fields
        /// <summary>
        /// Built from the factory in the constructor and used by ExcluirItem, EditarItem and
        /// DoAdicionarDetalhe to store detail items.
        /// </summary>
        private readonly IDataService<ItemDetalheOrdemServico> _dataService;

        private readonly IDialogService _dialogService;

        private readonly IUserDialogs _userDialogs;

        private readonly IMvxNavigationService _navigationService;

        private ListItem _selectedItem;

        private MvxObservableCollection<ItemDetalheOrdemServicoWrapper> _itemDetalheOrdemServicoList;
        #endregion

        #region Properties

        /// <summary>
        /// Set only by Inicio; DoAdicionarDetalhe dereferences it, so it must be assigned first.
        /// </summary>
        public OrdemServico OrdemServico { get; set; }

        public MvxObservableCollection<ItemDetalheOrdemServicoWrapper> ItemDetalheOrdemServicoList
        {
            get => _itemDetalheOrdemServicoList;
            set
            {
                _itemDetalheOrdemServicoList = value;
                // The whole collection is replaced at once, so the notification makes bound views
                // rebind to the new instance.
                RaisePropertyChanged(() => ItemDetalheOrdemServicoList);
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

        /// <summary>
        /// Wrappers go into a separate collection that is assigned once at the end. Being async
        /// void, callers cannot await it, so the list keeps its previous value until the delay
        /// ends.
        /// </summary>
        public async void Inicio(OrdemServico ordemServico, MvxObservableCollection<ItemDetalheOrdemServico> itensDetalheOrdemServico)
        {
            OrdemServico = ordemServico;

            var listaAux = new MvxObservableCollection<ItemDetalheOrdemServicoWrapper>();
            foreach (ItemDetalheOrdemServico f in itensDetalheOrdemServico)
                listaAux.Add(new ItemDetalheOrdemServicoWrapper(f, this, _dialogService));

            await Task.Delay(500); //Quando passa 300 apenas, ocorre o erro "O.S. não encontrada"

            ItemDetalheOrdemServicoList = listaAux;
        }
        #endregion

        #region Construtor

        public ItensDetalheOrdemServicoViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService,
            IUserDialogs userDialogs, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<ItemDetalheOrdemServico>();
            _dialogService = dialogService;
            _userDialogs = userDialogs;
            _navigationService = navigationService;
        }

        #endregion

        #region Métodos

        /// <summary>
        /// Items with no positive internal code were never stored and are ignored. An external code
        /// of 0 means a local-only item, which is deleted; otherwise the item is kept and unlinked
        /// by setting CdOrdemServico to 0. Example: internal 5, external 0 is deleted; internal 5,
        /// external 12 is updated. The displayed wrapper list is not changed here.
        /// </summary>
        public void ExcluirItem(ItemDetalheOrdemServico item)
        {
            if (item == null || item.CdItemDetalheOrdemServicoInterno <= 0)
                return;

            if (item.CdItemDetalheOrdemServicoExterno == 0)
            {
                _dataService.Delete(item);
            }
            else
            {
                item.CdOrdemServico = 0;

                _dataService.Update(item);
            }

        }

        /// <summary>
        /// The editor changes the item in place, so Descricao is saved first. If the action is not
        /// confirmed, only Descricao is restored and bindings are refreshed.
        /// </summary>
        public async Task EditarItem(ItemDetalheOrdemServico item)
        {
            var descOriginal = item.Descricao;
            await _navigationService.Navigate<AdicionarDetalheOrdemServicoViewModel, ItemDetalheOrdemServico, bool>(item);

            if (!item.AcaoConfirmada)
            {
                item.Descricao = descOriginal;
                item.RaiseAllPropertiesChanged();
                return;
            }
            // Flagged as changed before it is stored.
            item.DadosAlterados = true;
            await _dataService.Update(item);
            item.RaiseAllPropertiesChanged();
        }

        #endregion

        #region Controle de navegação

        public override void VoltarPressionado()
        {
            // VoltarParaLista is passed as the alert's callback.
            _dialogService.Alert("Quaisquer alterações não salvas serão perdidas.", "Deseja voltar para a lista de O.S.?",
                "Sim", "Não",
                VoltarParaLista);
        }

        public override async Task<bool> PermiteSair()
        {
            // Returns true when the user taps "Sim" (OkText), false otherwise.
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
            // Goes to the order list and passes a fresh, empty OrdemServico as its parameter.
            NavigationService.Navigate<OrdemServicoListViewModel, OrdemServico>(new OrdemServico());
        }

        #endregion

        #region Comandos

        /// <summary>
        /// Each read of this property creates a new command instance.
        /// </summary>
        public IMvxCommand AdicionaDetalhe => new MvxCommand<EventArgs>((args) =>
        {
            DoAdicionarDetalhe(args);
        });
        public async void DoAdicionarDetalhe(EventArgs e)
        {
            // The client is checked first, then the vehicle, which is skipped when
            // Global.SemVeiculoOs is true. Each failure alerts and returns before the editor
            // opens.
            if (OrdemServico.Pessoa == null)
            {
                _dialogService.Alert("É necessário informar o cliente da O.S.", "Informe o Cliente");
                return;
            }

            if (!Global.SemVeiculoOs && OrdemServico.Veiculo == null)
            {
                _dialogService.Alert("É necessário informar o veículo da O.S.", "Informe o Veículo");
                return;
            }

            var itemDetalheOrdemServico = new ItemDetalheOrdemServico();

            await _navigationService.Navigate<AdicionarDetalheOrdemServicoViewModel, ItemDetalheOrdemServico, bool>(itemDetalheOrdemServico);

            // The editor fills this new item in place; if it is not confirmed, nothing is stored.
            if (!itemDetalheOrdemServico.AcaoConfirmada) return;

            // An internal code of 0 means the item is not stored yet. It is linked to the order's
            // internal and external codes, inserted, and then added to both the order's list and
            // the displayed list.
            if (itemDetalheOrdemServico.CdItemDetalheOrdemServicoInterno == 0)
            {
                itemDetalheOrdemServico.OrdemServico = OrdemServico;
                itemDetalheOrdemServico.CdOrdemServico = OrdemServico.CdOrdemServicoInterno;
                itemDetalheOrdemServico.CdOrdemServicoExterno = OrdemServico.CdOrdemServicoExterno;
                itemDetalheOrdemServico.DadosAlterados = true;

                await _dataService.Insert(itemDetalheOrdemServico);
                OrdemServico.ItemDetalheOSList.Add(itemDetalheOrdemServico);
                // Adding to the bound observable collection shows the item without rebuilding the
                // list.
                ItemDetalheOrdemServicoList.Add(new ItemDetalheOrdemServicoWrapper(itemDetalheOrdemServico, this, _dialogService));

                itemDetalheOrdemServico.RaiseAllPropertiesChanged();
            }
            else
            {
                itemDetalheOrdemServico.DadosAlterados = true;
                await _dataService.Update(itemDetalheOrdemServico);
            }
            
        }

        #endregion
    }
}
