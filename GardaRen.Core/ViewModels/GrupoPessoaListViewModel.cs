/*
 * Lets the user pick a person group for a Pessoa being edited, then returns that Pessoa to
 * PessoaViewModel. Prepare loads every GrupoPessoa row with a raw SQL query. It keeps a copy
 * sorted by description as the source for filtering. FiltraAmbiente narrows the shown list by
 * description without regard to case. Selecting a group writes it onto the Pessoa. Going back
 * returns the Pessoa unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class GrupoPessoaListViewModel : BaseViewModel<Pessoa>
    {
        private IDataService<GrupoPessoa> _dataService;
        private IDialogService _dialogService;
        private Pessoa _pessoa;
        public bool ModoPesquisa { get; set; }
        private List<GrupoPessoa> _grupoPessoaList;
        public List<GrupoPessoa> GrupoPessoaList
        {
            get => _grupoPessoaList;
            set =>
                this.RaiseAndSetIfChanged(ref _grupoPessoaList, value);
        }

        private List<GrupoPessoa> _grupoPessoaListOriginal;
        public List<GrupoPessoa> GrupoPessoaListOriginal
        {
            get => _grupoPessoaListOriginal;
            set =>
                this.RaiseAndSetIfChanged(ref _grupoPessoaListOriginal, value);
        }

        public GrupoPessoaListViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<GrupoPessoa>();
            _dialogService = dialogService;
        }

        public void FiltraAmbiente(IEnumerable<char> text)
        {
            var clean = new string(text.ToArray());
            // Upper-casing both sides makes the match ignore case, and a null Descricao counts as
            // empty. Empty text restores the full sorted list.
            this.GrupoPessoaList = this.GrupoPessoaListOriginal.Where(p => (p.Descricao ?? "").ToUpper().Contains((clean ?? "").ToUpper())).ToList();
        }

        public override async void Prepare(Pessoa pessoa)
        {
            _pessoa = pessoa;
            // The shown list starts in query order.
            GrupoPessoaList = await _dataService.Query<GrupoPessoa>("SELECT DISTINCT * FROM GrupoPessoa");
            // The sorted copy is a separate list, so results come out ordered by Descricao only
            // after the first filter.
            GrupoPessoaListOriginal = GrupoPessoaList.OrderBy(o => o.Descricao).ToList();
            base.Prepare(pessoa);
        }

        #region Commands

        public MvxCommand<GrupoPessoa> SelecionaGrupoPessoa => new MvxCommand<GrupoPessoa>(DoSelecionaGrupoPessoa);

        private void DoSelecionaGrupoPessoa(GrupoPessoa elemento)
        {
            _pessoa.GrupoPessoa = elemento;
            // The Pessoa stores the group's external code, not some other identifier.
            _pessoa.CdGrupoPessoa = elemento.CdGrupoPessoaExterno;
            NavigationService.Navigate<PessoaViewModel, Pessoa>(_pessoa);
        }
        public override void VoltarPressionado()
        {
            NavigationService.Navigate<PessoaViewModel, Pessoa>(_pessoa);
        }
        #endregion
    }
}
