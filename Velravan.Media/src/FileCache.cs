/*
 * Defines a per-title file cache: check membership, save from a source file, find source files in
 * a folder and copy cached files out.
 */
namespace Velravan.Media
{
    public abstract class FileCache
    {
        public abstract void Distribute(TestData.TitlesRow title, string showPath);
        public abstract bool Contains(TestData.TitlesRow title);
        public abstract string FindExisting(string titlePath);
        public abstract bool Save(TestData.TitlesRow title, string path);
    }
}
