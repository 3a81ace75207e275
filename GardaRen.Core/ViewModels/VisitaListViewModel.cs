/*
 * Lists the current seller's visits page by page, optionally narrowed to one person. Prepare loads
 * the person filter when the visit came from a person, marks the model started and fetches the
 * first page. BuscarDados, also reached through IBuscaLista by the scroll listeners with the item
 * count as offset, queries the visits, fills each one's Pessoa and Cidade and merges the page into
 * VisitaList. The commands change the filter or open a visit.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class VisitaListViewModel : BaseViewModel<Visita>, IBuscaLista
    {
        private readonly IDataService<Visita> _dataService;
        private readonly IDataService<Pessoa> _dataServicePessoa;
        private readonly IDataService<Cidade> _dataServiceCidade;
        /// <summary>
        /// False until Prepare runs; BuscarDados returns false while it is unset, so early scroll
        /// events fetch nothing.
        /// </summary>
        private bool _iniciado;
        private Pessoa _pessoaFiltro;
        private MvxObservableCollection<Visita> _visitaList;

        public Pessoa PessoaFiltro
        {
            get => _pessoaFiltro;
            set => RaiseAndSetIfChanged(ref _pessoaFiltro, value);
        }

        public MvxObservableCollection<Visita> VisitaList
        {
            get => _visitaList;
            set => RaiseAndSetIfChanged(ref _visitaList, value);
        }

        public VisitaListViewModel(IDataServiceFactory dataServiceFactory, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<Visita>();
            _dataServicePessoa = dataServiceFactory.CreateFactory<Pessoa>();
            _dataServiceCidade = dataServiceFactory.CreateFactory<Cidade>();
        }

        public override async void Prepare(Visita visita)
        {
            // Only a visit flagged OrigemPessoa with a positive CdPessoa sets the filter; null or
            // any other visit leaves PessoaFiltro as it was.
            if (visita != null && visita.OrigemPessoa && visita.CdPessoa > 0)
            {
                PessoaFiltro = await _dataServicePessoa.Get(visita.CdPessoa);
            }

            _iniciado = true;
            await BuscarDados(0);
            base.Prepare(visita);
        }

        public async Task<bool> BuscarDados(int offset = 0, CancellationToken cancellationToken = default)
        {
            try
            {
                if (!_iniciado)
                {
                    return false;
                }

                var cdVendedor = Global.CdVendedor;
                // 0 means no person filter: with PessoaFiltro null, cdPessoa is 0 and the cdPessoa
                // == 0 clause matches every visit of Global.CdVendedor.
                var cdPessoa = PessoaFiltro?.CdPessoaInterno ?? 0;
                var lista = await _dataService.Get<int, DateTime>(v => v.CdFuncionario == cdVendedor && (cdPessoa == 0 || v.CdPessoa == cdPessoa),
                                                                  v => v.Situacao, 50, offset, true, v => v.DataHoraProgramada);

                // Each visit costs up to two extra awaited lookups, one for Pessoa and one for
                // Cidade; codes of 0 or less skip them.
                foreach (var visita in lista)
                {
                    if (visita.CdPessoa > 0)
                    {
                        visita.Pessoa = await _dataServicePessoa.Get(visita.CdPessoa);
                    }

                    if (visita.CdCidade > 0)
                    {
                        visita.Cidade = await _dataServiceCidade.Get(visita.CdCidade);
                    }
                }

                VisitaList = VisitaList.ComPagina(lista, offset);

                return true;
            }
            catch (Exception)
            {
                // Any failure, in the query or in a lookup, returns false and leaves VisitaList
                // unchanged.
                return false;
            }
        }

        public IMvxCommand BuscaPessoa => new MvxCommand(() => NavigationService.Navigate<PessoaListViewModel, Pedido>(new Pedido
        {
            ModoPesquisaVisitaLista = true,
            Visita = new Visita()
        }));

        public IMvxCommand LimpaPessoa => new MvxCommand(async () =>
        {
            // Asks for offset 0 again with no person, so the first page is fetched for the
            // seller's visits.
            PessoaFiltro = null;
            await BuscarDados(0);
        });

        public MvxCommand<Visita> SelecionaVisita => new MvxCommand<Visita>(visita => NavigationService.Navigate<VisitaViewModel, Visita>(visita));

        public IMvxCommand NovaVisita => new MvxCommand(() => NavigationService.Navigate<VisitaViewModel, Visita>(new Visita()));

        /// <summary>
        /// MainActivity's back handling calls this when a screen other than Home is showing and the
        /// drawer is closed, so back here opens Home.
        /// </summary>
        public override void VoltarPressionado()
        {
            NavigationService.Navigate<HomeViewModel>();
        }
    }
}
