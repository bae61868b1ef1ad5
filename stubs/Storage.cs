// Stands in for Microsoft.Xna.Framework.Storage (XNA 4.0's StorageDevice and StorageContainer),
// which MonoGame does not have. One device, always connected; a container is a real folder
// <root>/<container name>, where <root> is ~/SavedGames/ValviVan, or the folder named by the
// VALVIVAN_SAVE_DIR environment variable when it is set (tests use it to keep off the home folder).
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// The single storage device: the user's disk.
    /// </summary>
    public sealed class StorageDevice
    {
        /// <summary>
        /// Environment variable that, when set, replaces ~/SavedGames/ValviVan as the saved-games root.
        /// </summary>
        const string SaveDirVariable = "VALVIVAN_SAVE_DIR";

        StorageDevice()
        {
        }

        /// <summary>
        /// The folder that holds every container.
        /// </summary>
        internal static string RootFolder
        {
            get
            {
                string overridden = Environment.GetEnvironmentVariable(SaveDirVariable);
                if (!string.IsNullOrEmpty(overridden))
                    return overridden;
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "SavedGames", "ValviVan");
            }
        }

        /// <summary>
        /// There is no selector to show: the one device is chosen at once and callback is called
        /// before this returns.
        /// </summary>
        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            IAsyncResult result = new CompletedAsyncResult(new StorageDevice(), state);
            if (callback != null)
                callback(result);
            return result;
        }

        /// <summary>
        /// Returns the device chosen by BeginShowSelector.
        /// </summary>
        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)CompletedAsyncResult.End(result);
        }

        /// <summary>
        /// The disk is always there.
        /// </summary>
        public bool IsConnected
        {
            get { return true; }
        }

        /// <summary>
        /// Opens (creating if needed) the folder for the named container. The returned result's
        /// AsyncWaitHandle is already signalled.
        /// </summary>
        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string folder = Path.Combine(RootFolder, displayName);
            Directory.CreateDirectory(folder);

            IAsyncResult result = new CompletedAsyncResult(new StorageContainer(folder), state);
            if (callback != null)
                callback(result);
            return result;
        }

        /// <summary>
        /// Returns the container opened by BeginOpenContainer.
        /// </summary>
        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)CompletedAsyncResult.End(result);
        }
    }

    /// <summary>
    /// An open container: a folder whose files are addressed by name.
    /// </summary>
    public sealed class StorageContainer : IDisposable
    {
        readonly string folder;
        bool disposed;

        internal StorageContainer(string folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// Opens a file in the container. Every mode but Append opens it for reading and writing.
        /// </summary>
        public Stream OpenFile(string file, FileMode fileMode)
        {
            FileAccess access = fileMode == FileMode.Append ? FileAccess.Write : FileAccess.ReadWrite;
            return new FileStream(PathOf(file), fileMode, access);
        }

        public bool FileExists(string file)
        {
            return File.Exists(PathOf(file));
        }

        /// <summary>
        /// Names (without folder) of the container's files matching a pattern such as "*.esv",
        /// sorted so the order is the same on every run.
        /// </summary>
        public string[] GetFileNames(string searchPattern)
        {
            CheckOpen();
            string[] names = Directory.GetFiles(folder, searchPattern);
            for (int a = 0; a < names.Length; a++)
                names[a] = Path.GetFileName(names[a]);
            Array.Sort(names, StringComparer.Ordinal);
            return names;
        }

        /// <summary>
        /// Closes the container; its files stay on disk.
        /// </summary>
        public void Dispose()
        {
            disposed = true;
        }

        string PathOf(string file)
        {
            CheckOpen();
            return Path.Combine(folder, file);
        }

        void CheckOpen()
        {
            if (disposed)
                throw new ObjectDisposedException("StorageContainer");
        }
    }
}
