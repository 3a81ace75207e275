/*
 * Declares a back-press handler and an asynchronous check of whether leaving is allowed.
 */
using System.Threading.Tasks;

namespace GardaRen.Core.ViewModels
{
    public interface IBaseViewModel
    {
        void VoltarPressionado();
        Task<bool> PermiteSair();
    }
}
