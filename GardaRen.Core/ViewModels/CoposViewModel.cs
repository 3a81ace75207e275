/*
 * Lets the user set how many cups of each type belong to an order. The counts come from the
 * order's DescricaoCopos text, in the form "type|quantity" entries separated by ';'. The view
 * lists every stored cup type, wrapped in CoposWrapper. Confirmar closes with the wrapper list as
 * its result, while Cancelar and back close with null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class CoposViewModel : MvxViewModel<Pedido, List<CoposWrapper>>, IBaseViewModel
    {
        private readonly IDataService<Copos> _dataService;
        private readonly IMvxNavigationService _navigationService;
        private MvxObservableCollection<CoposWrapper> _coposList;

        public MvxObservableCollection<CoposWrapper> CoposList
        {
            get => _coposList;
            set => SetProperty(ref _coposList, value);
        }

        public CoposViewModel(IDataServiceFactory dataServiceFactory, IMvxNavigationService navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<Copos>();
            _navigationService = navigationService;
        }

        public override async void Prepare(Pedido pedido)
        {
            var quantidades = new Dictionary<int, int>();
            // A null description parses as empty. Malformed entries are skipped, and a repeated
            // type keeps its last value: "1|2;x;3|5;1|4" gives type 1 → 4 and type 3 → 5.
            foreach (var parte in (pedido.DescricaoCopos ?? string.Empty).Split(';'))
            {
                var valores = parte.Split('|');
                if (valores.Length == 2 && int.TryParse(valores[0], out var tipo) && int.TryParse(valores[1], out var quantidade))
                {
                    quantidades[tipo] = quantidade;
                }
            }

            // Loads all Copos rows with no filter, using TipoCopo as the key selector. Types
            // missing from the parsed text get quantity 0.
            var copos = await _dataService.Get<int>(null, c => c.TipoCopo);
            foreach (var copo in copos)
            {
                copo.Quantidade = quantidades.TryGetValue(copo.TipoCopo, out var quantidade) ? quantidade : 0;
            }

            CoposList = new MvxObservableCollection<CoposWrapper>(copos.Select(c => new CoposWrapper(c, pedido, this)));
        }

        /// <summary>
        /// Returns an empty list rather than null when nothing was loaded, so the caller can tell a
        /// confirmation (a list) from a cancel (null).
        /// </summary>
        public IMvxCommand Confirmar => new MvxCommand(() => _navigationService.Close(this, CoposList?.ToList() ?? new List<CoposWrapper>()));

        public IMvxCommand Cancelar => new MvxCommand(VoltarPressionado);

        public void VoltarPressionado()
        {
            _navigationService.Close(this, null);
        }

        public Task<bool> PermiteSair()
        {
            return Task.FromResult(true);
        }
    }
}
