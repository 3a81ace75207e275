/*
 * Declares building a Pedido into document bytes, fiscal or not, and emailing such bytes. Each
 * method takes the data service factory from the caller rather than holding one.
 */
using GardaRen.Core.Models;
using System.Threading.Tasks;

namespace GardaRen.Core.Services
{
    public interface IMontaDocumentoService
    {
        Task<byte[]> MontaDocumento(Pedido pedido, IDataServiceFactory dsFactory);
        Task<byte[]> MontaDocNaoFiscal(Pedido pedido, IDataServiceFactory dsFactory, int tamanhoImp = 0);
        Task<string> EnviaEmail(byte[] bytes, IDataServiceFactory dsFactory, Pedido pedido, string destinatario, string assunto, string corpo, bool isPedido = true, bool isNfe = false);
    }
}
