using System.Threading;
using System.Threading.Tasks;

namespace GardaRen.Core.Helpers
{
    // Listas com busca paginada.
    public interface IBuscaLista
    {
        Task<bool> BuscarDados(int offset, CancellationToken cancellationToken = default);
    }
}
