// Stand-in for the report's data source library: answers the dt_maintplc rows
// read through the platform client's database proxy.
using AlarmCenter.DataCenter;

namespace DtPolicy
{
    public class DataSource
    {
        public object GetData(object parameter)
        {
            return DataCenter.db_proxy.GetDataTableFromSQL("select serialnum, pic from dt_maintplc");
        }
    }
}
