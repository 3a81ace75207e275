/*
 * Creates a DataService<T> for any entity type, each one over the single SQLiteAsyncConnection
 * given to the constructor.
 */
using SQLite;

namespace GardaRen.Core.Services
{
    public class DataServiceFactory: IDataServiceFactory
    {
        private SQLiteAsyncConnection _db;
        public DataServiceFactory(SQLiteAsyncConnection db)
        {
            _db = db;
        }

        public IDataService<T> CreateFactory<T>() where T : class, new()
        {
            return new DataService<T>(_db);
        }
    }
}
