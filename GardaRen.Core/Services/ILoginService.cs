/*
 * Declares three Login overloads whose outcome is also exposed through the read-only
 * IsAuthenticated and ErrorMessage properties.
 */
using GardaRen.Core.Helpers;
using System.Threading.Tasks;

namespace GardaRen.Core.Services
{
    public interface ILoginService
    {
        bool IsAuthenticated { get; }
        string ErrorMessage { get; }

        Task<bool> Login();
        Task<bool> Login(string userName, string password, string scope);
        Task<bool> Login(string userName, string password);
    }
}
