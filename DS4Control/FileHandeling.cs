using System.IO;

namespace DS4Control
{
    public static class FileHandeling
    {
        /// <summary>
        /// The path itself where no file has it, else the first free "name (n).ext" beside it.
        /// </summary>
        public static string GetDuplicationFilename(string path)
        {
            if (!File.Exists(path))
                return path;
            string folder = Path.GetDirectoryName(path);
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);
            for (int n = 1; ; n++)
            {
                string candidate = Path.Combine(folder, name + " (" + n + ")" + extension);
                if (!File.Exists(candidate))
                    return candidate;
            }
        }
    }
}
