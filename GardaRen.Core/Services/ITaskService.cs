/*
 * Declares starting a task with an interval, caller-supplied services and an optional restart
 * flag.
 */
namespace GardaRen.Core.Services
{
    public interface ITaskService
    {
        void StartTask(int intervalo, IFetchDataService fetchDataService, IDataServiceFactory dataServiceFactory, IDialogService dialogService, IFileService fileService, bool restart = false);
    }
}
