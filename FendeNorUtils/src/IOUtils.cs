using System.IO;
using System.Collections;
namespace FendeNor.Utils
{
    public struct IOUtils
    {
          #region Files IO
        public static void WriteToFile(string file, string data)
        {
            FileStream LogFileStream = CreateFileStream(file);

            if (!LogFileStream.CanWrite)
            {
                string filename = LogFileStream.Name;
                LogFileStream.Close();
                LogFileStream = new FileStream(filename, FileMode.Append);
            }
            StreamWriter LogFileStreamWriter = new StreamWriter(LogFileStream);

            LogFileStreamWriter.WriteLine(data);

            LogFileStreamWriter.Close();
        }



        public static string ReadAllData(string file)
        {
            FileStream LogFileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None);
            StreamReader LogFileStreamReader = new StreamReader(LogFileStream);
            string code = LogFileStreamReader.ReadToEnd();
            LogFileStreamReader.Close();

            return code;
        }

        public static IList ReadFileByLines(string file)
        {
            FileStream LogFileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None);
            StreamReader LogFileStreamReader = new StreamReader(LogFileStream);
            string line = "";
            IList list = new ArrayList();
            while ((line = LogFileStreamReader.ReadLine())!= null)
            {
                list.Add(line);
            }

            LogFileStreamReader.Close();

            return list;
        }

        public static IList ReadFileAsBytes(string file)
        {
            FileStream LogFileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None);
            IList bytes = new ArrayList();
            int b;
            while ((b = LogFileStream.ReadByte()) != -1)
            {
                bytes.Add(b);
            }
            LogFileStream.Close();
            
            return bytes;
        }

        public static FileStream CreateFileStream(string fileName)
        {
            FileStream aFile = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            return aFile;
        }
        #endregion

    }

}
