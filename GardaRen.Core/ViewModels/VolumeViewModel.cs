/*
 * Collects a new Volume in a dialog and hands it back through a callback rather than a navigation
 * result. Prepare keeps the incoming Volume only for its CallbackAdicaoVolume and starts an empty
 * Volume for editing. Confirming passes the edited Volume to that callback, and both buttons close
 * through FecharDialog. FecharDialog is assigned from outside; if it is unset, nothing closes.
 */
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using System;

namespace GardaRen.Core.ViewModels
{
    public class VolumeViewModel : BaseViewModel<Volume>
    {
        private IDataService<Volume> _dataService;
        private IDialogService _dialogService;

        /// <summary>
        /// Invoked with ?., so when it is not set, cancel and confirm do not close anything.
        /// </summary>
        public Action FecharDialog { get; set; }

        private Volume _volume;
        public Volume Volume
        {
            get { return _volume; }
            private set
            {
                _volume = value;
                RaisePropertyChanged(() => Volume);
            }
        }

        /// <summary>
        /// Holds the caller's Volume. Only its callback is used, because the user edits a separate
        /// new Volume.
        /// </summary>
        private Volume _volumeParametro;
        private bool _isWeb;

        public bool IsWeb
        {
            get { return _isWeb; }
            private set
            {
                _isWeb = value;
                RaisePropertyChanged(() => IsWeb);
            }
        }

        public VolumeViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService,
            IUserDialogs userDialogs, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<Volume>();
            _dialogService = dialogService;
        }

        public override void Prepare(Volume volume)
        {
            _volumeParametro = volume;

            // Always starts from an empty Volume, so fields of the incoming Volume are not shown
            // for editing.
            Volume = new Volume();

            base.Prepare(volume);
        }
        
        public IMvxCommand CancelaClick => new MvxCommand(DoCancelaClick);

        private void DoCancelaClick()
        {
            FecharDialog?.Invoke();
        }


        public IMvxCommand ConfirmaClick => new MvxCommand(DoConfirmaClick);

        private void DoConfirmaClick()
        {
            Finalizar(Volume);
        }

        /// <summary>
        /// The callback runs before the dialog closes. A null parameter or callback skips the
        /// hand-off, but the dialog still closes.
        /// </summary>
        private void Finalizar(Volume v)
        {
            _volumeParametro?.CallbackAdicaoVolume?.Invoke(v);

            FecharDialog?.Invoke();
        }
    }
}
