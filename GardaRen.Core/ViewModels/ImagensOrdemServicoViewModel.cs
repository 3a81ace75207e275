/*
 * Manages the photos attached to a service order (O.S.). Inicio must be called with the order and
 * its existing images before use, since it sets OrdemServico and builds the wrapper list. Both
 * TirarFoto (camera) and AbrirGaleria (file picker) first check PermiteAdicionar and then pass a
 * file path to AdicionarImagem. AdicionarImagem copies the file next to Global.CaminhoBase, asks
 * for an optional description, inserts the record, and adds it to the order's list and to the
 * displayed list. Leaving asks for confirmation because unsaved changes are lost.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Plugin.FilePicker;
using Plugin.Media;
using Plugin.Media.Abstractions;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class ImagensOrdemServicoViewModel : BaseViewModel<OrdemServico>
    {
        private readonly IDataService<ImagemOrdemServico> _dataService;
        private readonly IDialogService _dialogService;
        private readonly IUserDialogs _userDialogs;
        private readonly IFileService _fileService;
        private OrdemServico _ordemServico;
        private MvxObservableCollection<ImagemOrdemServicoWrapper> _imagemOrdemServicoList;

        public OrdemServico OrdemServico
        {
            get => _ordemServico;
            set => RaiseAndSetIfChanged(ref _ordemServico, value);
        }

        public MvxObservableCollection<ImagemOrdemServicoWrapper> ImagemOrdemServicoList
        {
            get => _imagemOrdemServicoList;
            set => RaiseAndSetIfChanged(ref _imagemOrdemServicoList, value);
        }

        public ImagensOrdemServicoViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService, IUserDialogs userDialogs,
                                            IFileService fileService, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<ImagemOrdemServico>();
            _dialogService = dialogService;
            _userDialogs = userDialogs;
            _fileService = fileService;
        }

        public void Inicio(OrdemServico ordemServico, MvxObservableCollection<ImagemOrdemServico> imagens)
        {
            OrdemServico = ordemServico;
            // Each existing image is wrapped together with this view model and the dialog service.
            ImagemOrdemServicoList = new MvxObservableCollection<ImagemOrdemServicoWrapper>(imagens.Select(i => new ImagemOrdemServicoWrapper(i, this, _dialogService)));
        }

        public IMvxCommand TirarFoto => new MvxCommand(async () =>
        {
            if (!PermiteAdicionar())
            {
                return;
            }

            var foto = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions());
            await AdicionarImagem(foto?.Path);
        });

        public IMvxCommand AbrirGaleria => new MvxCommand(async () =>
        {
            if (!PermiteAdicionar())
            {
                return;
            }

            var arquivo = await CrossFilePicker.Current.PickFile(new[] { "image/*" });
            await AdicionarImagem(arquivo?.FilePath);
        });

        private bool PermiteAdicionar()
        {
            // The emitted check comes first, so an emitted order gets the "emitted" message even
            // when its key is also 0. A null order, or one with internal key 0 (not yet saved),
            // gets the "save first" message.
            if (OrdemServico?.SituacaoOrdemServico != null && OrdemServico.SituacaoOrdemServico.Emitida)
            {
                _dialogService.Alert("Não é possível adicionar imagens a uma O. S. emitida.", "Não permitido", "OK");
                return false;
            }

            if (OrdemServico == null || OrdemServico.CdOrdemServicoInterno == 0)
            {
                _dialogService.Alert("Salve a O. S. antes de adicionar imagens.", "O. S. não salva", "OK");
                return false;
            }

            return true;
        }

        private async Task AdicionarImagem(string origem)
        {
            // Covers a cancelled camera or picker: a null path, or a path to a file that does not
            // exist, returns silently without adding anything.
            if (string.IsNullOrWhiteSpace(origem) || !File.Exists(origem))
            {
                return;
            }

            // The name combines the internal order key, a timestamp to the second, and the source
            // extension, for example "os_42_" followed by 14 digits and ".jpg". The file goes into
            // the directory of Global.CaminhoBase, and an empty directory part is used when that
            // value is null.
            var nomeArquivo = $"os_{OrdemServico.CdOrdemServicoInterno}_{DateTime.Now:yyyyMMddHHmmss}{Path.GetExtension(origem)}";
            var destino = Path.Combine(Path.GetDirectoryName(Global.CaminhoBase ?? string.Empty) ?? string.Empty, nomeArquivo);
            if (!_fileService.CopiaArquivo(origem, destino))
            {
                _dialogService.Alert("Não foi possível salvar a imagem.", "Erro", "OK");
                return;
            }

            var descricao = await _userDialogs.PromptAsync(new PromptConfig
            {
                Title = "Descrição da imagem",
                OkText = "Ok",
                CancelText = "Sem descrição"
            });

            var imagem = new ImagemOrdemServico
            {
                CdOrdemServico = OrdemServico.CdOrdemServicoInterno,
                CdOrdemServicoExterno = OrdemServico.CdOrdemServicoExterno,
                NomeArquivo = nomeArquivo,
                DescricaoImagem = descricao.Ok ? descricao.Text : null,
                OrdemServico = OrdemServico
            };

            // The record is inserted first and then appended to both the order's ImagemOSList and
            // the displayed wrappers, so all three stay in step. Raising OrdemServico afterwards
            // refreshes bindings that read through the order.
            await _dataService.Insert(imagem);
            OrdemServico.ImagemOSList.Add(imagem);
            ImagemOrdemServicoList.Add(new ImagemOrdemServicoWrapper(imagem, this, _dialogService));
            RaisePropertyChanged(() => OrdemServico);
        }

        /// <summary>
        /// Removes only the stored record; neither collection is changed here.
        /// </summary>
        public async void ExcluirItem(ImagemOrdemServico imagem)
        {
            await _dataService.Delete(imagem);
        }

        public override void VoltarPressionado()
        {
            // Only the "Sim" callback navigates, and it opens the O.S. list with a new, empty
            // OrdemServico.
            _dialogService.Alert("Quaisquer alterações não salvas serão perdidas.", "Deseja voltar para a lista de O.S.?", "Sim", "Não",
                                 o => NavigationService.Navigate<OrdemServicoListViewModel, OrdemServico>(new OrdemServico()));
        }

        /// <summary>
        /// Returns the user's answer, so navigation away is blocked unless the user confirms.
        /// </summary>
        public override async Task<bool> PermiteSair()
        {
            return await _userDialogs.ConfirmAsync(new ConfirmConfig
            {
                CancelText = "Não",
                OkText = "Sim",
                Message = "Quaisquer alterações não salvas serão perdidas.",
                Title = "Deseja sair da O.S.?"
            });
        }
    }
}
