/*
 * Declares synchronization operations that each return a Task of string. None of them holds its
 * dependencies: the caller passes the IDataServiceFactory and IFileService every time. One method
 * syncs everything, one handles stock counting, and the rest take a single Pedido or
 * InutilizarFaixaDTO.
 */
using Acr.UserDialogs;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using System.Threading.Tasks;

namespace GardaRen.Core.Services
{
    public interface IFetchDataService
    {
        /// <summary>
        /// This property is settable through the interface, so any code holding the service can
        /// both read and change it.
        /// </summary>
        bool Sincronizando { get; set; }
        string VersaoSoftware { get; set; }
        /// <summary>
        /// completo defaults to false and idUnico to 0, so callers may omit both; IProgressDialog
        /// comes from Acr.UserDialogs.
        /// </summary>
        Task<string> SincronizarTudo(IDataServiceFactory dataServiceFactory, IProgressDialog pDialog, IFileService fileService, bool completo = false, int idUnico = 0);
        Task<string> SincronizarMovimento(Pedido pedido, IDataServiceFactory dataServiceFactory, IFileService fileService, bool deveImprimir = true, bool emitePeloPos = false);
        Task<string> SincronizarCancelamento(Pedido pedido, IDataServiceFactory dataServiceFactory, IFileService fileService);
        Task<string> SincronizarEstorno(Pedido pedido, IDataServiceFactory dataServiceFactory, IFileService fileService);
        Task<string> SincronizarInutilizacaoFaixa(InutilizarFaixaDTO inutilizar, IDataServiceFactory dataServiceFactory, IFileService fileService);
        Task<string> SincronizarContagemEstoque(IDataServiceFactory dataServiceFactory, IProgressDialog pDialog, IFileService fileService);
    }
}
