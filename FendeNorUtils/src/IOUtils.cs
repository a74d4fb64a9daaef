/*
 * Small static file helpers: writing text to a new or truncated file, and reading a whole file as
 * text, as a list of lines or as a list of byte values. Each read opens the file with
 * FileShare.None, so it fails while another stream holds the file open.
 */
using System.IO;
using System.Collections;
namespace FendeNor.Utils
{
    public struct IOUtils
    {
          #region Files IO
        /// <summary>
        /// Replaces the file contents with data plus one line terminator, because CreateFileStream
        /// truncates or creates the file.
        /// </summary>
        public static void WriteToFile(string file, string data)
        {
            FileStream fileStream = CreateFileStream(file);

            // The file is reopened in Append mode only when the created stream reports that it
            // cannot write.
            if (!fileStream.CanWrite)
            {
                string filename = fileStream.Name;
                fileStream.Close();
                fileStream = new FileStream(filename, FileMode.Append);
            }
            StreamWriter fileWriter = new StreamWriter(fileStream);

            fileWriter.WriteLine(data);

            fileWriter.Close();
        }



        public static string ReadAllData(string file)
        {
            FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None);
            StreamReader fileReader = new StreamReader(fileStream);
            string code = fileReader.ReadToEnd();
            fileReader.Close();

            return code;
        }

        /// <summary>
        /// Lines are stored without their terminators, and an empty file gives an empty list.
        /// </summary>
        public static IList ReadFileByLines(string file)
        {
            FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None);
            StreamReader fileReader = new StreamReader(fileStream);
            string line = "";
            IList list = new ArrayList();
            while ((line = fileReader.ReadLine())!= null)
            {
                list.Add(line);
            }

            fileReader.Close();

            return list;
        }

        /// <summary>
        /// Reads one byte at a time; each element is a boxed int from 0 to 255, and ReadByte
        /// returns -1 only at end of file.
        /// </summary>
        public static IList ReadFileAsBytes(string file)
        {
            FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None);
            IList bytes = new ArrayList();
            int b;
            while ((b = fileStream.ReadByte()) != -1)
            {
                bytes.Add(b);
            }
            fileStream.Close();
            
            return bytes;
        }

        /// <summary>
        /// FileMode.Create truncates an existing file or creates a new one, and FileShare.None
        /// blocks other opens until this stream is closed.
        /// </summary>
        public static FileStream CreateFileStream(string fileName)
        {
            return new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
        }
        #endregion

    }

}
