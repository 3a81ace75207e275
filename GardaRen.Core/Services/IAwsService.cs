using System.IO;
using System.Threading.Tasks;

namespace GardaRen.Core.Services
{
    public interface IAwsService
    {
        // Devolve string vazia em caso de sucesso, senão o texto do erro
        Task<string> UploadS3(string nomeArquivo, string chave, string contentType, Stream conteudo, bool apenasLocal);
        /// <summary>
        /// Unlike UploadS3, reports only success or failure, with no error text.
        /// </summary>
        Task<bool> DownloadS3(string caminhoLocal, string chave);
    }
}
