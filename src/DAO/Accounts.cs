namespace StoriesApplication.DAO
{
    public class Accounts
    {
        public static bool CheckAccount(string username, string password)
        {
            string query = "SELECT id FROM account WHERE username = @username AND password = @password";
            return DataProvider.ExecuteQuery(query, new object[] { username, password }).Rows.Count > 0;
        }

        public static bool CreateAccount(string username, string password)
        {
            try
            {
                string query = "INSERT INTO account (username, password) VALUES ( @username , @password )";
                DataProvider.ExecuteNonQuery(query, new object[] { username, password });
                return CheckAccount(username, password);

            }
            catch
            {
                return false;
            }
        }

    }
}
