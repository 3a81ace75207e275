/*
 * Shows the display text of one Visita received in Prepare and closes itself through the
 * navigation service.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using GardaRen.Core.Models;

namespace GardaRen.Core.ViewModels
{
    public class VisitaObsViewModel : BaseViewModel<Visita>
    {
        private Visita _visita;

        public Visita Visita
        {
            get => _visita;
            private set => RaiseAndSetIfChanged(ref _visita, value);
        }

        public string Texto => Visita?.TextoExibir;

        public VisitaObsViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
        }

        public override void Prepare(Visita visita)
        {
            Visita = visita;
            // Texto is derived from Visita and has no setter, so its change is raised here for
            // views bound to it.
            RaisePropertyChanged(() => Texto);
            base.Prepare(visita);
        }

        public IMvxCommand Fechar => new MvxCommand(() => NavigationService.Close(this));
    }
}
