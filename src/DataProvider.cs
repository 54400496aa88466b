/*
 * Runs SQL against MySQL through the static connection string, which ConfigSystem.LoadConfig
 * replaces with the stored one. Each call opens and disposes its own connection. Parameters are
 * bound by position: the query is split on spaces, and each token containing '@' takes the next
 * array element. For example, "SELECT * FROM t WHERE id = @id AND n = @n" with { 5, "x" } binds
 * @id to 5 and @n to "x". A placeholder written with adjacent punctuation, such as "(@id,",
 * becomes a parameter whose name includes that punctuation, and more placeholders than array
 * elements throw.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Linq;

namespace StoriesApplication
{
    public class DataProvider
    {

        /// <summary>
        /// Overwritten by LoadConfig; before that, ConfigSystem._APP_HOST copies this initial
        /// value.
        /// </summary>
        public static string CONECTION_STRING = "Server=203.0.113.10;Database=apptruyen_wpf;UId=apptruyen_wpf;Pwd=YOUR_DB_PASSWORD;port=3306;Pooling=false;Character Set=utf8";

        public static DataTable ExecuteQuery(string query, object[] parameter = null)
        {

            // Disposed when the method ends, so a query that throws still closes the connection.
            using MySqlConnection connection = new MySqlConnection(CONECTION_STRING);

            connection.Open();

            using MySqlCommand command = new MySqlCommand(query, connection);

            if (parameter != null)
            {

                string[] listParameter = query.Split(' ');
                int i = 0;
                foreach (string item in listParameter)
                {
                    if (item.Contains('@'))
                    {
                        command.Parameters.AddWithValue(item, parameter[i]);
                        i++;
                    }
                }


            }




            DataTable data = new DataTable();


            MySqlDataAdapter adapter = new MySqlDataAdapter(command);

            // Fill reads every result row into the table before the connection closes.
            adapter.Fill(data);

            connection.Close();



            return data;
        }

        public static bool ExecuteNonQuery(string query, object[] parameter = null)
        {


            // Disposed when the method ends, so a query that throws still closes the connection.
            using MySqlConnection connection = new MySqlConnection(CONECTION_STRING);

            connection.Open();

            using MySqlCommand command = new MySqlCommand(query, connection);

            if (parameter != null)
            {

                string[] listParameter = query.Split(' ');
                int i = 0;
                foreach (string item in listParameter)
                {
                    if (item.Contains('@'))
                    {
                        command.Parameters.AddWithValue(item, parameter[i]);
                        i++;
                    }
                }


            }


            int data = command.ExecuteNonQuery();


            connection.Close();

            // True when at least one row was affected, so an UPDATE that matches no rows returns
            // false.
            return data > 0;
        }


        public static int ExecuteScalar(string query)
        {
            // Disposed when the method ends, so a query that throws still closes the connection.
            using MySqlConnection connection = new MySqlConnection(CONECTION_STRING);
            connection.Open();

            int data = 0;

            using MySqlCommand command = new MySqlCommand(query, connection);

            // The first column of the first row is unboxed as int, so it must be a boxed Int32;
            // any other type, a null value, or no rows throws.
            data = (int)command.ExecuteScalar();

            connection.Close();
            return data;
        }
    }
}
