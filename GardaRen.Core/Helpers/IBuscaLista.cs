using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.ViewModels;

namespace GardaRen.Core.Helpers
{
    // Listas com busca paginada.
    public interface IBuscaLista
    {
        Task<bool> BuscarDados(int offset, CancellationToken cancellationToken = default);
    }

    public static class BuscaListaExtensions
    {
        // A primeira página troca a lista; as seguintes se juntam a ela.
        public static MvxObservableCollection<T> ComPagina<T>(this MvxObservableCollection<T> atual, IEnumerable<T> pagina, int offset)
        {
            // Only a later page with an existing list is appended. A null list always starts a new
            // collection, so a missing list never throws.
            if (offset > 0 && atual != null)
            {
                atual.AddRange(pagina);
                return atual;
            }
            // The first page returns a new instance, so whatever holds the list must take the
            // returned value.
            return new MvxObservableCollection<T>(pagina);
        }
    }
}
