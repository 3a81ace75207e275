/*
 * Routes each synchronisation call to one of three backends, all built in the constructor with the
 * software version read from Global. Order, cancellation, reversal and full-sync calls, along with
 * the Sincronizando flag, go to the web backend when Global.IsWeb is true and to the external one
 * otherwise. The flag is read on every call, so changing it redirects later calls. Stock counting
 * and range invalidation always use their fixed backend. Each method returns the backend's task
 * unchanged.
 */
using Acr.UserDialogs;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using System.Threading.Tasks;

namespace GardaRen.Core.Services
{
    public class FetchDataService : IFetchDataService
    {
        private IFetchDataService _fetchDataServiceWeb;
        private IFetchDataService _fetchDataServiceExterno;
        private IFetchDataService _fetchDataServiceContagemEstoque;

        public FetchDataService()
        {
            VersaoSoftware = Global.VersaoSoftware;
            _fetchDataServiceWeb = new FetchDataServiceWeb(VersaoSoftware);
            _fetchDataServiceExterno = new FetchDataServiceExterno(VersaoSoftware);
            _fetchDataServiceContagemEstoque = new FetchDataServiceContagemEstoque(VersaoSoftware);
        }

        /// <summary>
        /// Reads and writes the flag of whichever backend Global.IsWeb selects at that moment.
        /// Setting it while the web backend is active leaves the external backend's flag as it was,
        /// and the stock-count backend's flag is never touched.
        /// </summary>
        public bool Sincronizando
        {
            get
            {
                if(Global.IsWeb)
                {
                    return _fetchDataServiceWeb.Sincronizando;
                }
                else
                {
                    return _fetchDataServiceExterno.Sincronizando;
                }
            }
            set
            {
                if (Global.IsWeb)
                {
                    _fetchDataServiceWeb.Sincronizando = value;
                }
                else
                {
                    _fetchDataServiceExterno.Sincronizando = value;
                }
            }
        }

        /// <summary>
        /// Holds the value read in the constructor; the backends were given that value as a
        /// constructor argument.
        /// </summary>
        public string VersaoSoftware { get; set; }

        public Task<string> SincronizarCancelamento(Pedido pedido, IDataServiceFactory dataServiceFactory, IFileService fileService)
        {
            if (Global.IsWeb)
            {
                return _fetchDataServiceWeb.SincronizarCancelamento(pedido, dataServiceFactory, fileService);
            }
            else
            {
                return _fetchDataServiceExterno.SincronizarCancelamento(pedido, dataServiceFactory, fileService);
            }
        }

        public Task<string> SincronizarEstorno(Pedido pedido, IDataServiceFactory dataServiceFactory, IFileService fileService)
        {
            if (Global.IsWeb)
            {
                return _fetchDataServiceWeb.SincronizarEstorno(pedido, dataServiceFactory, fileService);
            }
            else
            {
                return _fetchDataServiceExterno.SincronizarEstorno(pedido, dataServiceFactory, fileService);
            }
        }

        public Task<string> SincronizarMovimento(Pedido pedido, IDataServiceFactory dataServiceFactory, IFileService fileService, bool deveImprimir = true, bool emitePeloPos = false)
        {
            if (Global.IsWeb)
            {
                return _fetchDataServiceWeb.SincronizarMovimento(pedido, dataServiceFactory, fileService, deveImprimir, emitePeloPos);
            }
            else
            {
                return _fetchDataServiceExterno.SincronizarMovimento(pedido, dataServiceFactory, fileService, deveImprimir, emitePeloPos);
            }
        }

        public Task<string> SincronizarTudo(IDataServiceFactory dataServiceFactory, IProgressDialog pDialog, IFileService fileService, bool completo, int idUnico = 0)
        {
            if (Global.IsWeb)
            {
                // The web backend always receives 0 as idUnico, and only the external backend gets
                // the caller's value. An idUnico of 5 reaches the external backend as 5 but the
                // web backend as 0.
                return _fetchDataServiceWeb.SincronizarTudo(dataServiceFactory, pDialog, fileService, completo, 0);
            }
            else
            {
                return _fetchDataServiceExterno.SincronizarTudo(dataServiceFactory, pDialog, fileService, completo, idUnico);
            }
        }

        public Task<string> SincronizarContagemEstoque(IDataServiceFactory dataServiceFactory, IProgressDialog pDialog, IFileService fileService)
        {
            // Goes to the stock-count backend whatever Global.IsWeb says.
            return _fetchDataServiceContagemEstoque.SincronizarContagemEstoque(dataServiceFactory, pDialog, fileService);
        }

        public Task<string> SincronizarInutilizacaoFaixa(InutilizarFaixaDTO inutilizar, IDataServiceFactory dataServiceFactory, IFileService fileService)
        {
            // Always uses the web backend, even when Global.IsWeb is false.
            return _fetchDataServiceWeb.SincronizarInutilizacaoFaixa(inutilizar, dataServiceFactory, fileService);
        }
    }
}
