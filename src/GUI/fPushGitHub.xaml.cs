using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using LibGit2Sharp;
using StoriesApplication.GUI;
using Credentials = LibGit2Sharp.Credentials;

namespace StoriesApplication.GUI
{
    /// <summary>
    /// Interaction logic for fPushGitHub.xaml
    /// </summary>
    public partial class fPushGitHub : Window
    {
        private string _repoPath = AppDomain.CurrentDomain.BaseDirectory;
        private string _repoPathUpdate = @"C:\Users\builder\Documents\WPF\StoriesApplication v51 bigupdate\CheckForUpdate2\bin\Debug";
        // The account's email and its GitHub PAT come from the environment, not from the program.
        private string _userName = Environment.GetEnvironmentVariable("GITHUB_USER");
        private string _password = Environment.GetEnvironmentVariable("GITHUB_TOKEN");
        string remoteRepoApp = "https://github.com/example-user/StoriesApplication.git";
        string remoteRepoUpdate = "https://github.com/example-user/CheckForUpdateStoriesApp.git";
        private string[] filesToPushApp = { "StoriesApplication.exe", "StoriesApplication.exe.config", "StoriesApplication.pdb", "SearchEngine.exe", "SearchEngine.exe.config", "SearchEngine.pdb" };
        private string[] filesToPushUpdate = { "CheckForUpdate2.exe", "CheckForUpdate2.exe.config", "CheckForUpdate2.pdb" };

        public fPushGitHub()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            new Thread(() =>
            {
                // The pushes and their message boxes run on this thread, so the window stays
                // responsive; only Close runs on the window's dispatcher thread.
                // The app goes first, then the updater. Each call catches its own errors, so
                // the updater is still pushed when the app push fails.
                PushToGitHubLib(_repoPath, filesToPushApp, remoteRepoApp);
                PushToGitHubLib(_repoPathUpdate, filesToPushUpdate, remoteRepoUpdate);

                Dispatcher.Invoke(Close);
            }).Start();
        }

        /// <summary>
        /// Stages the listed files in the repository, pulls, commits and pushes to the given
        /// remote. It reports each outcome in a message box and never throws.
        /// </summary>
        public void PushToGitHubLib(string repoPath, string[] _filesToPush, string _repoURL)
        {
            try
            {
                using (var repo = new Repository(repoPath))
                {
                    foreach (var file in _filesToPush)
                    {
                        string filePath = System.IO.Path.Combine(repoPath, file);
                        if (System.IO.File.Exists(filePath))
                        {
                            // Paths are staged relative to the repository root. Listed files that
                            // are missing are skipped.
                            Commands.Stage(repo, file);
                        }
                    }

                    var status = repo.RetrieveStatus();
                    // Any entry not ignored and not unaltered counts as a change, untracked files
                    // included, so this can pass while nothing was staged.
                    if (!status.Any(s => s.State != FileStatus.Ignored && s.State != FileStatus.Unaltered))
                    {
                        MessageBox.Show("Không có thay đổi nào để commit.");
                        return;
                    }

                    // The user name is the account's email.
                    var signature = new Signature(_userName, _userName, DateTime.Now);

                    var remote = repo.Network.Remotes["origin"];
                    // Reset origin when it is missing or points elsewhere, so each repository
                    // pulls from and pushes to its own remote URL only.
                    if (remote == null || remote.Url != _repoURL)
                    {
                        repo.Network.Remotes.Remove("origin");
                        remote = repo.Network.Remotes.Add("origin", _repoURL);
                    }

                    // Pull before committing so the new commit sits on top of the remote's history
                    // and the push below can fast-forward.
                    Commands.Pull(repo, signature, new PullOptions
                    {
                        FetchOptions = new FetchOptions
                        {
                            CredentialsProvider = (_url, _user, _cred) =>
                                new UsernamePasswordCredentials { Username = _userName, Password = _password }
                        }
                    });

                    // The commit message is the application's version string.
                    repo.Commit(ConfigSystem._VERSION, signature, signature);

                    var options = new PushOptions
                    {
                        CredentialsProvider = (_url, _user, _cred) =>
                            new UsernamePasswordCredentials { Username = _userName, Password = _password }
                    };

                    // Only the main branch is pushed. Any other branch the repository is on is not
                    // sent.
                    repo.Network.Push(remote, @"refs/heads/main", options);
                    MessageBox.Show("Push thành công!");
                }
            }
            catch (EmptyCommitException)
            {
                MessageBox.Show("Không có thay đổi nào để commit.");
            }
            catch (NonFastForwardException)
            {
                MessageBox.Show("Push thất bại: Repository trên GitHub đã thay đổi, vui lòng pull trước.");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Lỗi: " + ex.Message);
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+W closes the window.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control &&
                        e.Key == Key.W)
            {
                Close();
            }
        }
    }
}
