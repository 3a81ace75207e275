/*
 * ListView version of the recycler paging listener, with the same busy flag and last-count guard.
 */
using Android.Widget;
using GardaRen.Core.Helpers;

namespace GardaRen.Droid
{
    // Pede a próxima página (BuscarDados com a quantidade de itens) quando a ListView chega ao fim
    public class EndlessScrollListener : Java.Lang.Object, AbsListView.IOnScrollListener
    {
        private readonly IBuscaLista _buscaLista;
        private bool _buscando;
        private int _totalAnterior = -1;

        public EndlessScrollListener(IBuscaLista buscaLista)
        {
            _buscaLista = buscaLista;
        }

        public async void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
        {
            // The end counts as reached when the first visible index plus the visible count
            // reaches the total, e.g. 40 + 10 of 50 items, which requests offset 50.
            if (_buscando || totalItemCount == _totalAnterior || firstVisibleItem + visibleItemCount < totalItemCount)
            {
                return;
            }

            _buscando = true;
            _totalAnterior = totalItemCount;

            try
            {
                await _buscaLista.BuscarDados(totalItemCount);
            }
            finally
            {
                _buscando = false;
            }
        }

        /// <summary>
        /// Only OnScroll decides on paging; state changes need no action.
        /// </summary>
        public void OnScrollStateChanged(AbsListView view, ScrollState scrollState)
        {
        }
    }
}
