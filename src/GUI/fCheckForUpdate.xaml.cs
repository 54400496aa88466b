using System;
using System.IO;
using System.Threading;
using System.Windows;
using LibGit2Sharp;

namespace StoriesApplication.GUI
{
    /// <summary>
    /// Interaction logic for fCheckForUpdate.xaml
    /// </summary>
    public partial class fCheckForUpdate : Window
    {
        /// <summary>
        /// A relative path, so it resolves against the current working directory, not startupPath.
        /// </summary>
        string path = "CheckForUpdate";
        readonly string startupPath = AppDomain.CurrentDomain.BaseDirectory;
        public fCheckForUpdate()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Cloning blocks, so it runs on a background thread. IsBackground lets the process
            // exit without waiting for the clone.
            var thread = new Thread(() =>
            {
                try
                {
                    // This directory name is built by string concatenation, which works because
                    // BaseDirectory ends with a separator.
                    if (Directory.Exists(startupPath + "checK_for_update"))
                    {
                        DeleteAllInDirectory(startupPath + "checK_for_update");
                    }
                    if (!Directory.Exists(path)) // Nếu tồn tại trả về true
                    {
                        Directory.CreateDirectory(path);
                    }
                    // Repository.Clone needs an empty or missing target directory, so the folder
                    // is created and then emptied.
                    ClearDirectory(path);

                    string remoteRepoUrl = "https://git.example/updates/CheckForUpdate_ST.git";
                    Repository.Clone(remoteRepoUrl, path);
                    // Window members must be touched on the UI thread. The window closes only
                    // after a successful clone and stays open to show any error.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        Close();
                    }));
                }
                catch (Exception ex)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        _ = GUI.Message.fMessageOk.Show(this, ex.Message);
                    }));
                }
            })
            {
                IsBackground = true
            };
            thread.Start();
        }

        /// <summary>
        /// Best effort: a file or folder that cannot be deleted is reported to the console and
        /// skipped, and the root folder itself is kept.
        /// </summary>
        public static void DeleteAllInDirectory(string path)
        {
            if (!Directory.Exists(path))
                return; // Nếu thư mục không tồn tại, thoát

            // Xóa tất cả các file
            foreach (string file in Directory.GetFiles(path))
            {
                try
                {
                    File.SetAttributes(file, FileAttributes.Normal); // Đảm bảo file không còn readonly/hidden
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Không thể xóa file: {file}\n{ex.Message}");
                }
            }

            // Xóa tất cả các thư mục con
            foreach (string subDir in Directory.GetDirectories(path))
            {
                try
                {
                    // Read-only entries, as git object files often are, make a recursive
                    // Directory.Delete fail, so their flags are cleared first.
                    RemoveReadonlyFlags(subDir);
                    Directory.Delete(subDir, true); // Xóa tất cả trong thư mục con
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Không thể xóa thư mục: {subDir}\n{ex.Message}");
                }
            }
        }

        /// <summary>
        /// Children are handled before the directory's own attributes. Individual failures are
        /// ignored.
        /// </summary>
        private static void RemoveReadonlyFlags(string path)
        {
            // Đệ quy: thay đổi thuộc tính tất cả file và thư mục con
            foreach (string dir in Directory.GetDirectories(path))
            {
                RemoveReadonlyFlags(dir);
            }

            foreach (string file in Directory.GetFiles(path))
            {
                try
                {
                    File.SetAttributes(file, FileAttributes.Normal); // Bỏ readonly, hidden, system...
                }
                catch { }
            }

            // Cuối cùng, cũng thay đổi thuộc tính thư mục
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(path);
                dirInfo.Attributes = FileAttributes.Normal;
            }
            catch { }
        }

        /// <summary>
        /// The recursion mirrors the tree. An existing destination file is replaced only when
        /// overwrite is true, otherwise File.Copy throws.
        /// </summary>
        public static void CopyDirectory(string sourceDir, string destDir, bool overwrite = true)
        {
            // 1. Kiểm tra source
            if (!Directory.Exists(sourceDir))
                throw new DirectoryNotFoundException("Source directory does not exist: " + sourceDir);

            // 2. Đảm bảo thư mục đích tồn tại
            if (!Directory.Exists(destDir))
                Directory.CreateDirectory(destDir);

            // 3. Copy tất cả file
            foreach (string file in Directory.GetFiles(sourceDir))
            {
                string destFilePath = Path.Combine(destDir, Path.GetFileName(file));
                File.Copy(file, destFilePath, overwrite);
            }

            // 4. Copy đệ quy tất cả thư mục con
            foreach (string subDir in Directory.GetDirectories(sourceDir))
            {
                string destSubDir = Path.Combine(destDir, Path.GetFileName(subDir));
                CopyDirectory(subDir, destSubDir, overwrite); // gọi đệ quy
            }
        }

        /// <summary>
        /// Xóa tất cả file và thư mục con trong targetDirectory (giữ lại targetDirectory).
        /// </summary>
        /// <param name="targetDirectory">Thư mục gốc cần làm trống</param>
        /// <exception cref="DirectoryNotFoundException">Nếu targetDirectory không tồn tại</exception>
        public static void ClearDirectory(string targetDirectory)
        {
            if (!Directory.Exists(targetDirectory))
                throw new DirectoryNotFoundException("Thư mục không tồn tại: " + targetDirectory);

            // 1) Xóa thuộc tính ReadOnly nếu có trên mọi file và thư mục con
            foreach (string file in Directory.GetFiles(targetDirectory, "*", SearchOption.AllDirectories))
            {
                RemoveReadOnlyFlag(file);
            }
            foreach (string dir in Directory.GetDirectories(targetDirectory, "*", SearchOption.AllDirectories))
            {
                RemoveReadOnlyFlag(dir);
            }

            // 2) Xóa tất cả file trực tiếp trong targetDirectory
            foreach (string file in Directory.GetFiles(targetDirectory))
            {
                File.Delete(file);
            }

            // 3) Xóa tất cả thư mục con (đệ quy) trong targetDirectory
            foreach (string subDir in Directory.GetDirectories(targetDirectory))
            {
                // Tham số true => xóa đệ quy toàn bộ nội dung bên trong
                Directory.Delete(subDir, true);
            }
        }

        private static void RemoveReadOnlyFlag(string path)
        {
            // Nếu file hoặc thư mục có ReadOnly, loại bỏ nó
            FileAttributes attrs = File.GetAttributes(path);
            // Only the ReadOnly bit is cleared. Hidden and other attributes are kept.
            if ((attrs & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                attrs &= ~FileAttributes.ReadOnly;
                File.SetAttributes(path, attrs);
            }
        }

    }
}
