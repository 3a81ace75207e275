/*
 * Turns RecyclerView scroll events into at most one page request at a time, guarded by a busy flag
 * and by the item count of the last request.
 */
using Android.Content;
using Android.Support.V7.Widget;
using GardaRen.Core.Helpers;

namespace GardaRen.Droid.Assets
{
    // Pede a próxima página (BuscarDados com a quantidade de itens) quando a lista chega ao fim
    public class EndlessRecyclerScrollListener : RecyclerView.OnScrollListener
    {
        private readonly LinearLayoutManager _layoutManager;
        private readonly IBuscaLista _buscaLista;
        private bool _buscando;
        /// <summary>
        /// Starts at -1 so the first check never equals a real count, even 0.
        /// </summary>
        private int _totalAnterior = -1;

        public EndlessRecyclerScrollListener(LinearLayoutManager layoutManager, IBuscaLista buscaLista, Context context = null)
        {
            _layoutManager = layoutManager;
            _buscaLista = buscaLista;
        }

        public override async void OnScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            var total = _layoutManager.ItemCount;

            // Example: with 50 items and position 49 visible, offset 50 is requested; if that page
            // adds nothing, the count stays 50 and later scrolls are ignored until it changes.
            if (_buscando || total == _totalAnterior || _layoutManager.FindLastVisibleItemPosition() < total - 1)
            {
                return;
            }

            _buscando = true;
            _totalAnterior = total;

            try
            {
                await _buscaLista.BuscarDados(total);
            }
            finally
            {
                // Cleared in finally so a failing request does not block later ones.
                _buscando = false;
            }
        }
    }
}
