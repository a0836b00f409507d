using System.Configuration;
using MySql.Data.MySqlClient;

namespace POSMySQL.POSControl
{
    public class CDBUtil
    {
        // Opens a connection to the POS database named by web.config's POSConnection.
        public MySqlConnection EstablishConnection()
        {
            // The caller owns the returned open connection and must close it.
            MySqlConnection conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["POSConnection"].ConnectionString);
            conn.Open();
            return conn;
        }
    }
}
