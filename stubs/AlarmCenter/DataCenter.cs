// Stand-in for the alarm-center platform's client: the platform itself is not rebuilt.
// RunProxy records the login and contacts no address; db_proxy runs the SQL it is given
// on the SQLite database named by the "Platform" connection string in Web.config.
using System.Configuration;
using System.Data;
using Mono.Data.Sqlite;

namespace AlarmCenter.DataCenter
{
    public enum ClientType { StandardProgram_Current }

    public static class DataCenter
    {
        public static bool ProxyIsOk { get; private set; }
        public static UserProxy proxy { get; private set; }
        public static readonly DbProxy db_proxy = new DbProxy();

        public static void RunProxy(string ip, string name, string pwd, ClientType clientType, bool wait)
        {
            proxy = new UserProxy(name);
            ProxyIsOk = true;
        }
    }

    public class UserProxy
    {
        private readonly string userName;

        public UserProxy(string userName)
        {
            this.userName = userName;
        }

        public string GetUserName2SF()
        {
            return userName;
        }
    }

    public class DbProxy
    {
        private static SqliteConnection Open()
        {
            var connection = new SqliteConnection(ConfigurationManager.ConnectionStrings["Platform"].ConnectionString);
            connection.Open();
            return connection;
        }

        public DataTable GetDataTableFromSQL(string sql)
        {
            using (var connection = Open())
            {
                var table = new DataTable();
                new SqliteDataAdapter(sql, connection).Fill(table);
                return table;
            }
        }

        public int ExecuteSQL(string sql)
        {
            using (var connection = Open())
            using (var command = new SqliteCommand(sql, connection))
            {
                return command.ExecuteNonQuery();
            }
        }
    }
}
