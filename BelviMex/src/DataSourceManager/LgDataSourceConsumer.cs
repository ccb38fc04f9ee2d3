/*
 * Declares a callback that receives an LgDataSourceAccessor, plus a name getter.
 */
namespace BelviMex.DataSourceManager {
    public interface LgDataSourceConsumer {
        void DataSourceModified (LgDataSourceAccessor dataAccessor);
        string GetName ();
    }
}
