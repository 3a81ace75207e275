/*
 * Shows a list of PosCadastrados given by the caller and hands the one the user taps back as the
 * navigation result. Cancelling closes without a result. Prepare copies the incoming list into a
 * bindable collection. SelectPosCommand and CancelCommand both finish by closing this view model
 * through the navigation service.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels.PosControle
{
    /// <summary>
    /// The first type argument is the list to display and the second is the item returned to the
    /// view model that navigated here.
    /// </summary>
    public class ListaPosViewModel : MvxViewModel<List<PosCadastrados>, PosCadastrados>
    {
        private IDialogService _dialogService;
        private IUserDialogs _userDialogs;
        private IMvxNavigationService _navigationService;

        /// <summary>
        /// A new command is built on every read of this property, unlike SelectPosCommand. It
        /// closes without passing any item back.
        /// </summary>
        public IMvxAsyncCommand CancelCommand => new MvxAsyncCommand(Cancel);

        private MvxCommand<PosCadastrados> _selectPosCommand;

        private List<PosCadastrados> _listaPos;

        private MvxObservableCollection<PosCadastrados> _poscontroleList;

        public MvxObservableCollection<PosCadastrados> PosControleList
        {
            get => _poscontroleList;
            // Raises a change notification, so a bound list refreshes when Prepare assigns the
            // collection.
            set => this.RaiseAndSetIfChanged(ref _poscontroleList, value);
        }

        public ListaPosViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService
            , IUserDialogs userDialogs, IMvxNavigationService navigationService)
        {
            _dialogService = dialogService;
            _userDialogs = userDialogs;
            _navigationService = navigationService;
        }
        
        public override async void Prepare(List<PosCadastrados> parameter)
        {
            _listaPos = parameter;
            PosControleList = new MvxObservableCollection<PosCadastrados>(parameter);
        }

        /// <summary>
        /// Created on first access and cached in _selectPosCommand, so the same command instance is
        /// reused after that.
        /// </summary>
        public MvxCommand<PosCadastrados> SelectPosCommand => _selectPosCommand ??
            (_selectPosCommand = new MvxCommand<PosCadastrados>(async (pos) =>
            {
                await SelectPos(pos);
            }));

        private async Task SelectPos(PosCadastrados pos)
        {
            // Closing with pos delivers it as the result of the caller's awaited navigation.
            await _navigationService.Close(this, pos); 
        }


        private async Task Cancel()
        {
            await _navigationService.Close(this);
        }
        
    }
}
