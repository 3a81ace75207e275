/*
 * Dialog for editing the description of one service-order detail. Prepare takes the caller's item
 * and copies its description into Descricao for editing. Confirm rejects a blank value, writes the
 * trimmed text back into that same item object and closes with true. Cancel closes with false and
 * leaves the description unchanged. Both paths set AcaoConfirmada on the item, so the caller can
 * read the outcome from either the result or the item.
 */
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class AdicionarDetalheOrdemServicoViewModel : MvxViewModel<ItemDetalheOrdemServico, bool>, IBaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IDialogService _dialogService;
        private ItemDetalheOrdemServico _item;
        private string _descricao;

        public string Descricao
        {
            get => _descricao;
            set => SetProperty(ref _descricao, value);
        }

        public AdicionarDetalheOrdemServicoViewModel(IDialogService dialogService, IMvxNavigationService navigationService)
        {
            _dialogService = dialogService;
            _navigationService = navigationService;
        }

        /// <summary>
        /// Must run before either command, since both dereference _item.
        /// </summary>
        public override void Prepare(ItemDetalheOrdemServico item)
        {
            _item = item;
            Descricao = item.Descricao;
        }

        /// <summary>
        /// A new command instance is built on every read of this property.
        /// </summary>
        public IMvxCommand Confirmar => new MvxCommand(DoConfirmar);

        private void DoConfirmar()
        {
            // A value of only spaces fails too, and the dialog stays open.
            if (string.IsNullOrWhiteSpace(Descricao))
            {
                _dialogService.Alert("Informe a descrição do serviço.", "Descrição obrigatória", "OK");
                return;
            }

            _item.Descricao = Descricao.Trim();
            _item.AcaoConfirmada = true;
            _navigationService.Close(this, true);
        }

        public IMvxCommand Cancelar => new MvxCommand(VoltarPressionado);

        public void VoltarPressionado()
        {
            _item.AcaoConfirmada = false;
            _navigationService.Close(this, false);
        }

        public Task<bool> PermiteSair()
        {
            return Task.FromResult(true);
        }
    }
}
