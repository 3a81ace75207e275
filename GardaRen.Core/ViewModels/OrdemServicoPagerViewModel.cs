/*
 * Hosts the four pages of one service order: general data, items, item details and images, each a
 * child view model built here with the same services. Prepare gets the order and its three
 * collections either from storage or from the object passed in, then hands them to the children,
 * awaiting First before starting the others. Leaving asks for confirmation because unsaved edits
 * are lost.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class OrdemServicoPagerViewModel : BaseViewModel<OrdemServico>
    {
        private readonly IDataServiceFactory _dataServiceFactory;
        private readonly IDialogService _dialogService;
        private readonly IUserDialogs _userDialogs;
        private OrdemServico _ordemServico;

        public OrdemServico OrdemServico
        {
            get => _ordemServico;
            set
            {
                _ordemServico = value;
                // SituacaoExtenso is derived from the order, so it is raised together with it.
                RaisePropertyChanged(() => OrdemServico);
                RaisePropertyChanged(() => SituacaoExtenso);
            }
        }

        /// <summary>
        /// Shows "O.S. Aberta" while the order has no situation or its situation has no
        /// description.
        /// </summary>
        public string SituacaoExtenso => OrdemServico?.SituacaoOrdemServico?.Descricao ?? "O.S. Aberta";

        public OrdemServicoViewModel First { get; private set; }
        public ItensOrdemServicoViewModel Second { get; private set; }
        public ItensDetalheOrdemServicoViewModel Third { get; private set; }
        public ImagensOrdemServicoViewModel Fourth { get; private set; }

        public OrdemServicoPagerViewModel(IDataServiceFactory dataServiceFactory,
                                          IDialogService dialogService,
                                          IUserDialogs userDialogs,
                                          IMontaDocumentoService montaDocumentoService,
                                          IMvxNavigationService navigationService,
                                          IFetchDataService fetchDataService,
                                          IFileService fileService) : base(navigationService)
        {
            _dataServiceFactory = dataServiceFactory;
            _dialogService = dialogService;
            _userDialogs = userDialogs;

            // Created directly rather than through navigation, so they live as long as this pager.
            First = new OrdemServicoViewModel(dataServiceFactory, dialogService, userDialogs, montaDocumentoService, navigationService, fetchDataService, fileService);
            Second = new ItensOrdemServicoViewModel(dataServiceFactory, dialogService, userDialogs, navigationService);
            Third = new ItensDetalheOrdemServicoViewModel(dataServiceFactory, dialogService, userDialogs, navigationService);
            Fourth = new ImagensOrdemServicoViewModel(dataServiceFactory, dialogService, userDialogs, fileService, navigationService);
        }

        public override async void Prepare(OrdemServico ordemServico)
        {
            var itens = new MvxObservableCollection<ItemOrdemServico>();
            var detalhes = new MvxObservableCollection<ItemDetalheOrdemServico>();
            var imagens = new MvxObservableCollection<ImagemOrdemServico>();

            try
            {
                // An existing order (internal code above 0) is reloaded from storage only when
                // ModoPesquisa is false; the list clears it before opening an order, while the
                // situation screen sets it on the way back so the edits carried in the object are
                // kept.
                if (ordemServico.CdOrdemServicoInterno > 0 && !ordemServico.ModoPesquisa)
                {
                    var cdOrdemServico = ordemServico.CdOrdemServicoInterno;
                    ordemServico = await _dataServiceFactory.CreateFactory<OrdemServico>().Get(cdOrdemServico);
                    itens = new MvxObservableCollection<ItemOrdemServico>(await _dataServiceFactory.CreateFactory<ItemOrdemServico>().Get<int>(i => i.CdOrdemServico == cdOrdemServico));
                    detalhes = new MvxObservableCollection<ItemDetalheOrdemServico>(await _dataServiceFactory.CreateFactory<ItemDetalheOrdemServico>().Get<int>(d => d.CdOrdemServico == cdOrdemServico));
                    imagens = new MvxObservableCollection<ImagemOrdemServico>(await _dataServiceFactory.CreateFactory<ImagemOrdemServico>().Get<int>(i => i.CdOrdemServico == cdOrdemServico));

                    var dataServiceProduto = _dataServiceFactory.CreateFactory<Produto>();
                    // Items with a product code above 0 get their Produto loaded one by one.
                    foreach (var item in itens)
                    {
                        if (item.CdProduto > 0)
                        {
                            item.Produto = await dataServiceProduto.Get(item.CdProduto);
                        }
                    }
                }
                else
                {
                    // A new order, or one coming back from a sub-screen, uses the collections it
                    // carries, with empty ones when they are null.
                    itens = ordemServico.ItemOSList ?? itens;
                    detalhes = ordemServico.ItemDetalheOSList ?? detalhes;
                    imagens = ordemServico.ImagemOSList ?? imagens;
                }
            }
            catch (Exception)
            {
                // Any failure while loading swaps in a blank order; the local collections keep
                // whatever was loaded before the failure.
                ordemServico = new OrdemServico();
            }

            // Ensures the order's own three lists are not null when the children receive it.
            ordemServico.ItemOSList = ordemServico.ItemOSList ?? new MvxObservableCollection<ItemOrdemServico>();
            ordemServico.ItemDetalheOSList = ordemServico.ItemDetalheOSList ?? new MvxObservableCollection<ItemDetalheOrdemServico>();
            ordemServico.ImagemOSList = ordemServico.ImagemOSList ?? new MvxObservableCollection<ImagemOrdemServico>();
            OrdemServico = ordemServico;

            await First.Inicio(ordemServico, itens, detalhes, imagens);
            Second.Inicio(ordemServico, itens);
            Third.Inicio(ordemServico, detalhes);
            Fourth.Inicio(ordemServico, imagens);
            RaisePropertyChanged(() => SituacaoExtenso);
            base.Prepare(ordemServico);
        }

        public override void VoltarPressionado()
        {
            // The callback returns to the list, passing a blank OrdemServico.
            _dialogService.Alert("Quaisquer alterações não salvas serão perdidas.", "Deseja voltar para a lista de O.S.?", "Sim", "Não",
                                 o => NavigationService.Navigate<OrdemServicoListViewModel, OrdemServico>(new OrdemServico()));
        }

        public override async Task<bool> PermiteSair()
        {
            // Leaving is allowed only when the user confirms with "Sim".
            return await _userDialogs.ConfirmAsync(new ConfirmConfig
            {
                CancelText = "Não",
                OkText = "Sim",
                Message = "Quaisquer alterações não salvas serão perdidas.",
                Title = "Deseja sair da O.S.?"
            });
        }
    }
}
