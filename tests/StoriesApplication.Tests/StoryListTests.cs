using StoriesApplication.DAO;
using Xunit;

namespace StoriesApplication.Tests
{
    /// <summary>The jobs of the story list (MainWindow) and the login window it opens first.</summary>
    public class StoryListTests
    {
        public StoryListTests() => LocalDatabase.Use();

        [Fact]
        public void Login_NewAccountLogsIn_WrongPasswordAndTakenNameRefused()
        {
            string user = LocalDatabase.NewName("user");

            Assert.True(Accounts.CreateAccount(user, "secret"));
            Assert.True(Accounts.CheckAccount(user, "secret"));
            Assert.False(Accounts.CheckAccount(user, "wrong"));
            Assert.False(Accounts.CreateAccount(user, "other"));
        }
    }
}
