// Stand-in for the PCLStorage package, which NuGet does not serve here: a small working file store with only
// what EvroDex calls. Local storage is the user's local application data folder; every call completes off the
// caller's thread, as a file store's does.
using System;
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum CreationCollisionOption
    {
        OpenIfExists
    }

    public interface IFile
    {
        Task WriteAllTextAsync(string contents);

        Task<string> ReadAllTextAsync();
    }

    public interface IFolder
    {
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);

        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
    }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
    }

    public class FileSystem : IFileSystem
    {
        public static IFileSystem Current { get; } = new FileSystem();

        public IFolder LocalStorage => new Folder(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create));
    }

    class Folder : IFolder
    {
        readonly string path;

        public Folder(string path)
        {
            this.path = path;
        }

        // OpenIfExists: an existing folder or file is opened, a missing one is created.
        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            return Task.Run(() => (IFolder)new Folder(Directory.CreateDirectory(Path.Combine(path, desiredName)).FullName));
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            return Task.Run(() =>
            {
                string file = Path.Combine(path, desiredName);
                new FileStream(file, FileMode.OpenOrCreate).Dispose();
                return (IFile)new StoredFile(file);
            });
        }
    }

    class StoredFile : IFile
    {
        readonly string path;

        public StoredFile(string path)
        {
            this.path = path;
        }

        public Task WriteAllTextAsync(string contents)
        {
            return Task.Run(() => File.WriteAllText(path, contents));
        }

        public Task<string> ReadAllTextAsync()
        {
            return Task.Run(() => File.ReadAllText(path));
        }
    }
}
