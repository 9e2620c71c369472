/*
 * Writes the whole content of a seekable stream to a file, refusing an existing file or directory
 * path unless overwrite is true.
 */
using System;
using System.IO;

namespace ALTALIX.Diver.Utilities
{
    public static class StreamExtension
    {
        public static void SaveAsFile(this Stream stream, string path, bool overwrite = false)
        {
            if (!overwrite)
            {
                if (File.Exists(path) || Directory.Exists(path))
                {
                    throw new Exception("The path already exists");
                }
            }

            using (FileStream fs = File.Create(path, Math.Max(1, (int)stream.Length)))
            {
                // Rewinds first so the full content is written wherever the caller left the
                // position.
                stream.Position = 0;
                byte[] data = new byte[stream.Length];
                int offset = 0, read;
                while (offset < data.Length && (read = stream.Read(data, offset, data.Length - offset)) > 0)
                {
                    offset += read;
                }
                fs.Write(data, 0, data.Length);
            }
        }
    }
}
