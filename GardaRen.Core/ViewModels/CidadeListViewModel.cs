/*
 * City picker opened with a Pessoa. It searches the local Cidade table 50 rows at a time, matching
 * the text with or without accents. Choosing a city, or pressing back with no choice, routes to
 * one of three screens depending on the Pessoa's search flags. The Pessoa, its Pedido or its
 * Visita carries the result there.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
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
    public class CidadeListViewModel : BaseViewModel<Pessoa>, IBuscaLista
    {
        private readonly IDataService<Cidade> _dataService;
        private Pessoa _pessoa;
        private string _textoPesquisa;
        /// <summary>
        /// Stays false until Prepare runs, so a search text bound before then does not query a
        /// Pessoa-less screen.
        /// </summary>
        private bool _iniciado;
        private MvxObservableCollection<Cidade> _cidadeList;

        public string TextoPesquisa
        {
            get => _textoPesquisa;
            set
            {
                RaiseAndSetIfChanged(ref _textoPesquisa, value);
                // Every change starts a new search from offset 0 without awaiting it. Failures are
                // absorbed inside BuscarDados.
                Task.Run(async () => await BuscarDados(0));
            }
        }

        public MvxObservableCollection<Cidade> CidadeList
        {
            get => _cidadeList;
            set => RaiseAndSetIfChanged(ref _cidadeList, value);
        }

        public CidadeListViewModel(IDataServiceFactory dataServiceFactory, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<Cidade>();
        }

        /// <summary>
        /// async void: the first page is awaited before base.Prepare runs.
        /// </summary>
        public override async void Prepare(Pessoa pessoa)
        {
            _pessoa = pessoa;
            _iniciado = true;
            await BuscarDados(0);
            base.Prepare(pessoa);
        }

        /// <summary>
        /// Decomposes to FormD, drops the combining marks and uppercases: "São Paulo" becomes "SAO
        /// PAULO", and null becomes "".
        /// </summary>
        private static string SemAcento(string texto)
        {
            var normalizado = (texto ?? string.Empty).Normalize(NormalizationForm.FormD);
            return new string(normalizado.Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray()).ToUpper();
        }

        /// <summary>
        /// Returns false before Prepare or on any exception, and true once a page has been loaded.
        /// </summary>
        public async Task<bool> BuscarDados(int offset = 0, CancellationToken cancellationToken = default)
        {
            try
            {
                if (!_iniciado)
                {
                    return false;
                }

                var sql = "SELECT * FROM Cidade";
                var parametros = new List<object>();
                if (!string.IsNullOrWhiteSpace(TextoPesquisa))
                {
                    // The first pattern, stripped of accents, is compared with DescricaoSemAcento.
                    // The second, raw and uppercased, is compared with Descricao. That lets both
                    // "sao" and "são" find "São".
                    sql += " WHERE UPPER(DescricaoSemAcento) LIKE ? OR UPPER(Descricao) LIKE ?";
                    parametros.Add("%" + SemAcento(TextoPesquisa.Trim()) + "%");
                    parametros.Add("%" + TextoPesquisa.Trim().ToUpper() + "%");
                }

                // Ordering by Descricao keeps the pages at offsets 0, 50 and 100 consistent with
                // each other.
                sql += $" ORDER BY Descricao LIMIT 50 OFFSET {offset}";
                var lista = await _dataService.Query<Cidade>(sql, parametros.ToArray());

                CidadeList = CidadeList.ComPagina(lista, offset);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Picking a row passes the city. Back passes null, which navigates the same way but
        /// changes nothing.
        /// </summary>
        public MvxCommand<Cidade> SelecionaCidade => new MvxCommand<Cidade>(Voltar);

        public override void VoltarPressionado()
        {
            Voltar(null);
        }

        private void Voltar(Cidade cidade)
        {
            if (_pessoa.ModoPesquisaPessoa)
            {
                // Reuses the attached order, or builds one that carries the Pessoa's mode flags
                // and visit, so the person list knows what it was opened for.
                var pedido = _pessoa.Pedido ?? new Pedido
                {
                    ModoPesquisa = _pessoa.ModoPesquisa,
                    ModoPesquisaVisita = _pessoa.ModoPesquisaVisita,
                    ModoPesquisaVisitaLista = _pessoa.ModoPesquisaVisitaLista,
                    ModoPesquisaNfe = _pessoa.ModoPesquisaNfe,
                    ModoPesquisaVeiculo = _pessoa.ModoPesquisaVeiculo,
                    TrocaAtiva = _pessoa.Troca,
                    OrdemCompraAtiva = _pessoa.OrdemCompra,
                    Visita = _pessoa.Visita
                };
                pedido.DescricaoPesquisaPessoa = _pessoa.DescricaoPesquisaPessoa;
                // With no city chosen, any earlier CdCidadePesquisaPessoa on a reused order is
                // kept.
                if (cidade != null)
                {
                    pedido.CdCidadePesquisaPessoa = cidade.CdCidade;
                }

                NavigationService.Navigate<PessoaListViewModel, Pedido>(pedido);
                return;
            }

            // Requires a Visita as well as the flag. Otherwise control falls through to the person
            // edit screen.
            if (_pessoa.ModoPesquisaVisita && _pessoa.Visita != null)
            {
                if (cidade != null)
                {
                    _pessoa.Visita.CdCidade = cidade.CdCidade;
                    _pessoa.Visita.Cidade = cidade;
                }

                NavigationService.Navigate<VisitaViewModel, Visita>(_pessoa.Visita);
                return;
            }

            // Sets the object and the code together, since only the code is stored.
            if (cidade != null)
            {
                _pessoa.Cidade = cidade;
                _pessoa.CdCidade = cidade.CdCidade;
            }

            NavigationService.Navigate<PessoaViewModel, Pessoa>(_pessoa);
        }
    }
}
