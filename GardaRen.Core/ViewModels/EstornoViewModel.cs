/*
 * Offers a reversal note (estorno) after the cancellation deadline of a note has passed. Prepare
 * keeps the TipoMovimento it receives and loads the movement types whose model is
 * TipoMovimento.ModeloNfe, ordered by description. Confirmar closes the view and then hands the
 * selected type to the CallbackEstorno on the received object; Cancelar and back close without
 * calling it.
 */
using System.Collections.Generic;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class EstornoViewModel : BaseViewModel<TipoMovimento>
    {
        private readonly IDataService<TipoMovimento> _dataService;
        private TipoMovimento _parametro;
        private List<TipoMovimento> _tipoMovimentoList;
        private TipoMovimento _tipoMovimentoSelecionado;

        public string Mensagem => "O prazo para cancelamento desta nota foi excedido. É possível emitir uma nota de estorno.";

        public List<TipoMovimento> TipoMovimentoList
        {
            get => _tipoMovimentoList;
            set => RaiseAndSetIfChanged(ref _tipoMovimentoList, value);
        }

        public TipoMovimento TipoMovimentoSelecionado
        {
            get => _tipoMovimentoSelecionado;
            set => RaiseAndSetIfChanged(ref _tipoMovimentoSelecionado, value);
        }

        public EstornoViewModel(IDataServiceFactory dataServiceFactory, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<TipoMovimento>();
        }

        public override async void Prepare(TipoMovimento tipoMovimento)
        {
            _parametro = tipoMovimento;
            TipoMovimentoList = await _dataService.Get<string>(t => t.CdModelo == TipoMovimento.ModeloNfe, t => t.Descricao);
            base.Prepare(tipoMovimento);
        }

        public IMvxCommand Confirmar => new MvxCommand(DoConfirmar);

        private async void DoConfirmar()
        {
            await NavigationService.Close(this);
            // The view closes before the callback runs. The selection may be null if the user
            // confirmed without choosing, and nothing is invoked when the parameter or its
            // callback is null.
            _parametro?.CallbackEstorno?.Invoke(TipoMovimentoSelecionado);
        }

        /// <summary>
        /// Closing this way never calls the callback, so the caller is only notified through
        /// CallbackEstorno when the user confirms.
        /// </summary>
        public IMvxCommand Cancelar => new MvxCommand(() => NavigationService.Close(this));

        public override void VoltarPressionado()
        {
            NavigationService.Close(this);
        }
    }
}
