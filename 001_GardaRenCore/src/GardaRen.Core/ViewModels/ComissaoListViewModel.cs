using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class ComissaoListViewModel : BaseViewModel<MovComissao>
    {
        private readonly IDataService<MovComissao> _dataService;
        private readonly IDataService<Pessoa> _dataServicePessoa;
        private readonly IUserDialogs _userDialogs;
        private DateTime _dataInicio;
        private DateTime _dataFim;
        private Pessoa _pessoaFiltro;
        private MvxObservableCollection<MovComissao> _comissaoList;
        private decimal _totalDocumentos;
        private decimal _totalComissao;

        public string DataInicioString => _dataInicio.ToString("dd/MM/yyyy");
        public string DataFimString => _dataFim.ToString("dd/MM/yyyy");

        public Pessoa PessoaFiltro
        {
            get => _pessoaFiltro;
            set => RaiseAndSetIfChanged(ref _pessoaFiltro, value);
        }

        public MvxObservableCollection<MovComissao> ComissaoList
        {
            get => _comissaoList;
            set => RaiseAndSetIfChanged(ref _comissaoList, value);
        }

        public decimal TotalDocumentos
        {
            get => _totalDocumentos;
            set => RaiseAndSetIfChanged(ref _totalDocumentos, value);
        }

        public decimal TotalComissao
        {
            get => _totalComissao;
            set => RaiseAndSetIfChanged(ref _totalComissao, value);
        }

        public ComissaoListViewModel(IDataServiceFactory dataServiceFactory, IUserDialogs userDialogs, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<MovComissao>();
            _dataServicePessoa = dataServiceFactory.CreateFactory<Pessoa>();
            _userDialogs = userDialogs;
        }

        public override async void Prepare(MovComissao movComissao)
        {
            _dataInicio = LerData(movComissao.DataInicioString, new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1));
            _dataFim = LerData(movComissao.DataFimString, DateTime.Today);
            if (movComissao.OrigemFiltro && movComissao.CdPessoa > 0)
            {
                PessoaFiltro = await _dataServicePessoa.Get(movComissao.CdPessoa);
            }

            await BuscarDados();
            base.Prepare(movComissao);
        }

        private static DateTime LerData(string texto, DateTime padrao)
        {
            return DateTime.TryParseExact(texto, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var data) ? data : padrao;
        }

        private async Task BuscarDados()
        {
            var sql = "SELECT m.* FROM MovComissao m LEFT JOIN Pessoa p ON p.CdPessoaExterno = m.CdPessoa WHERE m.DtMovto >= ? AND m.DtMovto < ?";
            var parametros = new List<object> { _dataInicio.Date, _dataFim.Date.AddDays(1) };
            if (PessoaFiltro != null)
            {
                sql += " AND p.CdPessoaInterno = ?";
                parametros.Add(PessoaFiltro.CdPessoaInterno);
            }

            var lista = await _dataService.Query<MovComissao>(sql + " ORDER BY m.DtMovto DESC", parametros.ToArray());
            ComissaoList = new MvxObservableCollection<MovComissao>(lista);
            TotalDocumentos = lista.Sum(m => m.VlDocumento);
            TotalComissao = lista.Sum(m => decimal.Round(m.VlDocumento * m.PercComissao / 100m, 2));
        }

        public IMvxCommand SelecionaDataInicio => new MvxCommand(async () => await DoSelecionaData(true));

        public IMvxCommand SelecionaDataFim => new MvxCommand(async () => await DoSelecionaData(false));

        private async Task DoSelecionaData(bool inicio)
        {
            var resultado = await _userDialogs.DatePromptAsync(new DatePromptConfig
            {
                Title = inicio ? "Data Início" : "Data Fim",
                CancelText = "Cancelar",
                SelectedDate = inicio ? _dataInicio : _dataFim
            });

            if (!resultado.Ok)
            {
                return;
            }

            if (inicio)
            {
                _dataInicio = resultado.SelectedDate.Date;
                RaisePropertyChanged(() => DataInicioString);
            }
            else
            {
                _dataFim = resultado.SelectedDate.Date;
                RaisePropertyChanged(() => DataFimString);
            }

            await BuscarDados();
        }

        public IMvxCommand BuscaPessoa => new MvxCommand(() => NavigationService.Navigate<PessoaListViewModel, Pedido>(new Pedido
        {
            ModoPesquisaComissao = true,
            DataInicioString = DataInicioString,
            DataFimString = DataFimString
        }));

        public IMvxCommand LimpaPessoa => new MvxCommand(async () =>
        {
            PessoaFiltro = null;
            await BuscarDados();
        });

        public override void VoltarPressionado()
        {
            NavigationService.Navigate<HomeViewModel>();
        }
    }
}
