/*
 * Static helpers for the file system: creating, deleting and listing directories; moving, copying,
 * deleting, reading and writing files with a named text encoding; splitting paths; toggling the
 * hidden attribute; and Windows dialogs for picking a file or folder. Most methods pass straight
 * to System.IO and let exceptions reach the caller. moveTo, writeFile and readFile instead catch
 * every exception and report failure through a false or empty result. destroyFile relies on
 * isFileInUse, which probes the file through the kernel32 _lopen call declared here.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text;

namespace itask
{
    class Files
    {
        /// <summary>
        /// Flags for _lopen: open for reading and writing while denying no sharing to other
        /// processes.
        /// </summary>
        public const int OF_READWRITE = 2;
        public const int OF_SHARE_DENY_NONE = 0x40;
        /// <summary>
        /// _lopen returns this value when the open fails.
        /// </summary>
        public const int HFILE_ERROR = -1;
        [DllImport("kernel32.dll")]
        public static extern int _lopen(string lpPathName, int iReadWrite);
        [DllImport("kernel32.dll")]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Exceptions from Directory.CreateDirectory propagate, so the result is true whenever the
        /// method returns; an existing directory is not an error.
        /// </summary>
        public static bool createDir(string path) {
            Directory.CreateDirectory(path);
            return true;
        }
        public static void destroyDir(string path, bool deleteSubDirs)
        {
            // With deleteSubDirs false, a non-empty directory makes Directory.Delete throw.
            Directory.Delete(path, deleteSubDirs);
        }

        public static string listFiles(string path)
        {
            // Files and subdirectories come back as full paths joined by newlines; an empty
            // directory gives an empty string.
            return string.Join("\n", Directory.GetFileSystemEntries(path));
        }

        public static void destroyFile(string path)
        {
            // Skips the delete with no signal whenever the probe fails, which includes a path that
            // does not exist or cannot be opened, so callers cannot tell a skip from a delete.
            if (isFileInUse(path))
                return;
            File.Delete(path);
        }
        public static bool moveTo(string org, string dst)
        {
            bool result = true;
            try
            {
                // Any exception, such as a destination that already exists or a missing source,
                // becomes false.
                File.Move(org, dst);
            }
            catch
            {
                result = false;
            }
            return result;
        }
        public static void copyTo(string org, string dst, bool overwrite)
        {
            File.Copy(org, dst, overwrite);
        }
        public static string getShortName(string path)
        {
            return Path.GetFileName(path);
        }


        public static long getSize(string path)
        {
            return new FileInfo(path).Length;
        }
        public static string getExtension(string path)
        {
            // Removes the leading dot: "report.tar.gz" gives ".gz" and then "gz"; a name with no
            // extension gives "".
            return Path.GetExtension(path).Replace(".", "");
        }
        public static string getDirectory(string path)
        {
            return Path.GetDirectoryName(path);
        }
        public static string getShortNameWithoutExtension(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }
        public static bool isFileInUse(string path)
        {
            // The read-write open fails with HFILE_ERROR when another process holds the file
            // without sharing, but also for a missing file or denied access, and all of these
            // count as in use here.
            int vHandle = _lopen(path, Files.OF_READWRITE | Files.OF_SHARE_DENY_NONE);
            CloseHandle(new IntPtr(vHandle));
            return (vHandle == HFILE_ERROR);
        }
        public static bool writeFile(string path, string content, bool append, string encoding)
        {
            bool result = true;
            StreamWriter sw = null;
            try
            {
                // Encoding.GetEncoding takes a name such as "utf-8"; an unknown name throws inside
                // the try and yields false. With append false, an existing file is overwritten.
                sw = new StreamWriter(path, append, Encoding.GetEncoding(encoding));
                sw.Write(content);
                sw.Flush();
            }
            catch
            {
                result = false;
            }
            finally
            {
                if (null != sw)
                {
                    // Closing in finally releases the file handle even after a failed write.
                    sw.Close();
                }
            }
            return result;
        }
        public static string readFile(string path, string encoding) {
            string result = "";
            StreamReader sr = null;
            try
            {
                sr = new StreamReader(path, Encoding.GetEncoding(encoding));
                // Any failure, including a missing file or an unknown encoding name, leaves result
                // as "", which callers cannot tell apart from an empty file.
                result = sr.ReadToEnd();
            }
            catch
            {
            }
            finally
            {
                if (null != sr)
                {
                    sr.Close();
                }
            }
            return result;
        }

        public static string selectFile()
        {
            // If the dialog is cancelled or closed, the result stays the empty string.
            string filename = "";
            OpenFileDialog open = new OpenFileDialog();
            DialogResult dialogResult = open.ShowDialog();
            if (DialogResult.OK == dialogResult)
            {
                filename = open.FileName;
            }
            return filename;
        }

        public static string selectDir()
        {
            // As in selectFile, cancelling returns the empty string.
            string dirname = "";
            FolderBrowserDialog open = new FolderBrowserDialog();
            DialogResult dialogResult = open.ShowDialog();
            if (DialogResult.OK == dialogResult)
            {
                dirname = open.SelectedPath;
            }
            return dirname;
        }

        public static void hideFile(string path) {
            FileInfo file = new FileInfo(path);
            if (file.Exists) {
                // OR keeps the existing attributes and adds only Hidden; a missing file is left
                // alone without error.
                File.SetAttributes(path, file.Attributes | FileAttributes.Hidden);
            } 
        }
        public static void hideDir(string path)
        {
            // DirectoryInfo is used because FileInfo.Exists is false for a directory path;
            // File.SetAttributes accepts either kind.
            DirectoryInfo dir = new DirectoryInfo(path);
            if (dir.Exists)
            {
                File.SetAttributes(path, dir.Attributes | FileAttributes.Hidden);
            }
        }

        public static void showFile(string path) {
            FileInfo file = new FileInfo(path);
            if (file.Exists)
            {
                // AND with the complement clears only the Hidden bit and leaves the other
                // attributes set.
                File.SetAttributes(path, file.Attributes & ~FileAttributes.Hidden);
            }
        }

        public static bool exists(string path)
        {
            // Returns false for directories, since FileInfo only reports files.
            return new FileInfo(path).Exists;
        }

        public static void showDir(string path)
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            if (dir.Exists)
            {
                File.SetAttributes(path, dir.Attributes & ~FileAttributes.Hidden);
            }
        }

    }
}
