// Stand-in for the console's storage device (Microsoft.Xna.Framework.Storage), which MonoGame
// does not have. The one device is this machine's user data folder (XDG_DATA_HOME or
// ~/.local/share); a container is a real folder under it, created when it is opened.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        public bool IsConnected
        {
            get { return true; }
        }

        public StorageContainer OpenContainer(string titleName)
        {
            string path = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                titleName.Replace('\\', '/'));
            Directory.CreateDirectory(path);
            return new StorageContainer(this, path);
        }
    }

    public class StorageContainer : IDisposable
    {
        public StorageContainer(StorageDevice device, string path)
        {
            StorageDevice = device;
            Path = path;
        }

        public string Path { get; private set; }
        public StorageDevice StorageDevice { get; private set; }

        public void Dispose()
        {
        }
    }
}
