/*
 * Builds a typed data service for a model type.
 */
namespace GardaRen.Core.Services
{
    public interface IDataServiceFactory
    {
        IDataService<T> CreateFactory<T>() where T : class, new();
    }
}
