/*
 * Lets the user pick the state registration (inscrição estadual) for an NF-e order. The list
 * starts with the current company's registration and is followed by the other registrations of
 * EmpresaInscricoes, skipping blanks and exact duplicates. Both selecting an entry and going back
 * return to PedidoPagerNfeViewModel with the same order and ModoPesquisa set.
 */
using System.Collections.Generic;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class InscricaoEstadualListViewModel : BaseViewModel<Pedido>
    {
        private readonly IDataService<EmpresaInscricoes> _dataService;
        private Pedido _pedido;
        private List<string> _inscricaoEstadualList;

        public List<string> InscricaoEstadualList
        {
            get => _inscricaoEstadualList;
            set => RaiseAndSetIfChanged(ref _inscricaoEstadualList, value);
        }

        public InscricaoEstadualListViewModel(IDataServiceFactory dataServiceFactory, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<EmpresaInscricoes>();
        }

        public override async void Prepare(Pedido pedido)
        {
            _pedido = pedido;
            var lista = new List<string>();
            // The current company's registration is added first so it always heads the list. Later
            // entries are skipped when they repeat a value already present, compared
            // case-sensitively.
            if (!string.IsNullOrWhiteSpace(Global.EmpresaAtual?.InscricaoEstadual))
            {
                lista.Add(Global.EmpresaAtual.InscricaoEstadual);
            }

            foreach (var inscricao in await _dataService.Get())
            {
                if (!string.IsNullOrWhiteSpace(inscricao.InscricaoEstadual) && !lista.Contains(inscricao.InscricaoEstadual))
                {
                    lista.Add(inscricao.InscricaoEstadual);
                }
            }

            InscricaoEstadualList = lista;
            base.Prepare(pedido);
        }

        public MvxCommand<string> SelecionaInscricaoEstadual => new MvxCommand<string>(DoSelecionaInscricaoEstadual);

        private void DoSelecionaInscricaoEstadual(string inscricaoEstadual)
        {
            // The choice is written directly onto the shared order object, which is then passed
            // back to the pager.
            _pedido.InscricaoEstadualPedido = inscricaoEstadual;
            VoltarPressionado();
        }

        public override void VoltarPressionado()
        {
            // Returns by navigating forward to a pager with the same order instead of closing this
            // view. ModoPesquisa is set both on selection and on back.
            _pedido.ModoPesquisa = true;
            NavigationService.Navigate<PedidoPagerNfeViewModel, Pedido>(_pedido);
        }
    }
}
