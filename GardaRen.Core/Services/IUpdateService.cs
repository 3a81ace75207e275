/*
 * Declares updating the application from a URL, with a bool result.
 */
using System.Threading.Tasks;

namespace GardaRen.Core.Services
{
    public interface IUpdateService
    {
        Task<bool> AtualizaAplicacao(string url, IDialogService dialogService, bool isSettings = false);
    }
}
