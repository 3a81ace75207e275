/*
 * Lists orders in the chosen period, of the kind set by the Troca and OrdemCompra flags, leaving
 * out deleted and Nfe orders, optionally narrowed to people whose name or trade name contains the
 * search text. The flags, period and text arrive in the Pedido given to Prepare and are sent on in
 * the same fields to the order pager. Each text change starts a new search on a background task,
 * and results from an older text are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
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
    public class PedidoListViewModel : ListaPeriodoViewModel<Pedido>, IBuscaLista
    {
        private readonly IDataService<Pedido> _dataService;
        private readonly IDataService<Pessoa> _dataServicePessoa;
        private string _textoPesquisa;
        private bool _iniciado;
        private MvxObservableCollection<Pedido> _pedidoList;

        public bool Troca { get; private set; }
        public bool OrdemCompra { get; private set; }
        /// <summary>
        /// False when Global.ModuloConsulta is set; DoNovoPedido checks it as well.
        /// </summary>
        public bool PermiteNovo => !Global.ModuloConsulta;

        public string TextoPesquisa
        {
            get => _textoPesquisa;
            set
            {
                RaiseAndSetIfChanged(ref _textoPesquisa, value);
                // Each change searches again from the first page, without awaiting.
                Task.Run(async () => await BuscarDados(0));
            }
        }

        public MvxObservableCollection<Pedido> PedidoList
        {
            get => _pedidoList;
            set => RaiseAndSetIfChanged(ref _pedidoList, value);
        }

        public PedidoListViewModel(IDataServiceFactory dataServiceFactory, IUserDialogs userDialogs, IMvxNavigationService navigationService)
            : base(userDialogs, navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<Pedido>();
            _dataServicePessoa = dataServiceFactory.CreateFactory<Pessoa>();
        }

        public override async void Prepare(Pedido pedido)
        {
            Troca = pedido.TrocaAtiva;
            OrdemCompra = pedido.OrdemCompraAtiva;
            _dataInicio = LerData(pedido.DataInicioString, new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1));
            // Without saved dates the period runs from the first of the month through today.
            _dataFim = LerData(pedido.DataFimString, DateTime.Today);
            // Written to the field so the setter does not start a search of its own; the call
            // below loads the first page once.
            _textoPesquisa = pedido.DescricaoPesquisaPessoa;
            _iniciado = true;
            await BuscarDados(0);
            base.Prepare(pedido);
        }

        public async Task<bool> BuscarDados(int offset = 0, CancellationToken cancellationToken = default)
        {
            try
            {
                if (!_iniciado)
                {
                    return false;
                }

                // Snapshots so one query uses one consistent set of values while the user keeps
                // typing.
                var troca = Troca;
                var ordemCompra = OrdemCompra;
                var inicio = _dataInicio.Date;
                var fim = _dataFim.Date.AddDays(1);
                var textoPesquisa = TextoPesquisa;
                List<int> pessoas = null;

                if (!string.IsNullOrWhiteSpace(textoPesquisa))
                {
                    var texto = textoPesquisa.Trim().ToUpper();
                    var textoMinusculo = textoPesquisa.Trim().ToLower();
                    // Matches upper or lower case; when no person matches, pessoas is empty rather
                    // than null, so the order query returns nothing.
                    pessoas = (await _dataServicePessoa.Get<string>(p => p.Nome.ToUpper().Contains(texto) || p.Nome.ToLower().Contains(textoMinusculo)
                                                                        || p.NomeFantasia.ToUpper().Contains(texto) || p.NomeFantasia.ToLower().Contains(textoMinusculo)))
                        .Select(p => p.CdPessoaInterno).ToList();
                }

                // Orders are matched by CdPessoa against the internal codes of the people found.
                var lista = pessoas == null
                    ? await _dataService.Get<DateTime>(p => p.Troca == troca && p.OrdemCompra == ordemCompra && !p.Nfe && !p.Excluir && p.DtPedido >= inicio && p.DtPedido < fim,
                                                        p => p.DtPedido, 50, offset, false)
                    : await _dataService.Get<DateTime>(p => p.Troca == troca && p.OrdemCompra == ordemCompra && !p.Nfe && !p.Excluir && p.DtPedido >= inicio && p.DtPedido < fim && pessoas.Contains(p.CdPessoa),
                                                        p => p.DtPedido, 50, offset, false);

                // If the text changed during the query these results belong to an older search, so
                // they are discarded rather than overwrite the newer one.
                if (textoPesquisa != TextoPesquisa)
                {
                    return false;
                }

                PedidoList = await PaginaDePedidos(PedidoList, lista, offset, _dataServicePessoa);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected override Task AtualizarPeriodo() => BuscarDados(0);

        public IMvxCommand LimpaPessoa => new MvxCommand(() => TextoPesquisa = string.Empty);

        public MvxCommand<Pedido> SelecionaPedido => new MvxCommand<Pedido>(DoSelecionaPedido);

        private void DoSelecionaPedido(Pedido pedido)
        {
            // Only the order's internal code goes along, plus the list state that Prepare reads
            // back.
            NavigationService.Navigate<PedidoPagerViewModel, Pedido>(new Pedido
            {
                CdPedidoInterno = pedido.CdPedidoInterno,
                TrocaAtiva = Troca,
                OrdemCompraAtiva = OrdemCompra,
                DataInicioString = DataInicioString,
                DataFimString = DataFimString,
                DescricaoPesquisaPessoa = TextoPesquisa
            });
        }

        public IMvxCommand NovoPedido => new MvxCommand(DoNovoPedido);

        private void DoNovoPedido()
        {
            if (!PermiteNovo)
            {
                return;
            }

            Global.ItensPedido = null;
            NavigationService.Navigate<PedidoPagerViewModel, Pedido>(new Pedido
            {
                TrocaAtiva = Troca,
                OrdemCompraAtiva = OrdemCompra,
                DataInicioString = DataInicioString,
                DataFimString = DataFimString,
                DescricaoPesquisaPessoa = TextoPesquisa
            });
        }

        public override void VoltarPressionado()
        {
            NavigationService.Navigate<HomeViewModel>();
        }
    }
}
