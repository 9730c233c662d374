/*
 * Holds the cloud and local stores. Current, which the tasks use for saving, starts as the local
 * store and can be reassigned.
 */
namespace FiberizerWeb
{
    public class DataStore
    {
        public DataStore(CloudDataStore cloudDataStore, LocalDataStore localDataStore)
        {
            Cloud = cloudDataStore;
            Local = localDataStore;

            Current = Local;
        }

        public CloudDataStore Cloud { get; private set; }
        public LocalDataStore Local { get; private set; }

        public IDataStore Current { get; set; }
    }
}
