/*
 * Thin wrappers over File for reading and writing whole files of bytes or text. Both writers first
 * create the target folder, which does nothing when it already exists, and then replace the file.
 */
using System.IO;

namespace TeltaNix.Utils
{
    public static class FileStreamHelper
    {
        public static byte[] ReadBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        public static void WriteBytes(string path, byte[] data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
        }

        public static string ReadText(string path)
        {
            return File.ReadAllText(path);
        }

        public static void WriteText(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }
    }
}
