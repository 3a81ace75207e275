/*
 * Lets the user pick a situation for the service order open in the pager: it loads the situations
 * not marked Emitida, filters them by typed text, and on selection writes the choice into that
 * same OrdemServico object before going back to the pager.
 */
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class OrdemServicoSituacaoListViewModel : BaseViewModel<OrdemServico>
    {
        private readonly IDataService<SituacaoOrdemServico> _dataService;
        private OrdemServico _ordemServico;
        private List<SituacaoOrdemServico> _situacaoList;
        private List<SituacaoOrdemServico> _situacaoListOriginal;

        public List<SituacaoOrdemServico> SituacaoList
        {
            get => _situacaoList;
            set => RaiseAndSetIfChanged(ref _situacaoList, value);
        }

        public List<SituacaoOrdemServico> SituacaoListOriginal
        {
            get => _situacaoListOriginal;
            set => RaiseAndSetIfChanged(ref _situacaoListOriginal, value);
        }

        public OrdemServicoSituacaoListViewModel(IDataServiceFactory dataServiceFactory, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<SituacaoOrdemServico>();
        }

        public void FiltraSituacoes(IEnumerable<char> text)
        {
            var clean = new string(text.ToArray());
            // Case-insensitive contains on the description, with a null description treated as
            // empty; empty text matches every situation. Filtering always starts from the original
            // list, never from the previous result.
            SituacaoList = SituacaoListOriginal.Where(s => (s.Descricao ?? "").ToUpper().Contains((clean ?? "").ToUpper())).ToList();
        }

        public override async void Prepare(OrdemServico ordemServico)
        {
            _ordemServico = ordemServico;
            SituacaoList = await _dataService.Get<string>(s => !s.Emitida, s => s.Descricao);
            // Both properties point to the same list; filtering assigns a new list to SituacaoList
            // only, so the original stays whole.
            SituacaoListOriginal = SituacaoList;
            base.Prepare(ordemServico);
        }

        public MvxCommand<SituacaoOrdemServico> SelecionaSituacao => new MvxCommand<SituacaoOrdemServico>(DoSelecionaSituacao);

        private void DoSelecionaSituacao(SituacaoOrdemServico situacao)
        {
            _ordemServico.SituacaoOrdemServico = situacao;
            _ordemServico.CdSituacaoOrdemServico = situacao.CdSituacaoOrdemServico;
            VoltarPressionado();
        }

        public override void VoltarPressionado()
        {
            // Setting ModoPesquisa makes the pager keep the edits in this object instead of
            // reloading the order from storage; the back button and a selection both return this
            // way.
            _ordemServico.ModoPesquisa = true;
            NavigationService.Navigate<OrdemServicoPagerViewModel, OrdemServico>(_ordemServico);
        }
    }
}
