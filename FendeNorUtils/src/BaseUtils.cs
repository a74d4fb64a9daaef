/*
 * Static helpers gathered in one struct: Unix time conversion, application path lookup, a simple
 * HTTP GET and form POST, an Internet connectivity check that shows an error dialog, regex-based
 * string checks, URL and HTML encoding wrappers, Base64 conversion, binary serialization to files,
 * collection joining, blank-string tests and a silent regsvr32 launch. The methods share no state
 * and do not call one another, so each can be used alone and in any order. The network and file
 * methods pass failures on to the caller as exceptions, while the parse checks turn them into
 * false.
 */
using System;
using System.Runtime.InteropServices;

using System.Net;
using System.IO;

using System.Windows.Forms;
using System.Reflection;

using System.Collections;
using System.Web;

using System.Text;
using System.Text.RegularExpressions;

using System.Runtime.Serialization.Formatters.Binary;





namespace FendeNor.Utils
{
    public struct BaseUtils
    {
        /// <summary>
        /// Imported from the Windows Internet API; it returns whether the machine has a connection
        /// and writes connection description flags into Desc, which CheckConnection reads into a
        /// local and does not use.
        /// </summary>
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int Desc, int Reserved);

        #region Time
        /// <summary>
        /// Adds the seconds to the epoch tick count and then converts to local time; e.g. 86400
        /// gives 1970-01-02 00:00 UTC, which is then shifted by the local offset. ToLocalTime
        /// treats the Unspecified-kind epoch as UTC.
        /// </summary>
        public static DateTime ConvertFromUnixDate(int timestamp)//unix date
        {
            // First make a System.DateTime equivalent to the UNIX Epoch.

            long starttick = new System.DateTime(1970, 1, 1, 0, 0, 0, 0).Ticks;
            // The int is widened to long before it is multiplied by TicksPerSecond (10,000,000),
            // so the product cannot overflow.
            long stamptick = timestamp * TimeSpan.TicksPerSecond;
            stamptick = stamptick + starttick;

            DateTime ts = new DateTime(stamptick).ToLocalTime();
            return ts;
        }

        /// <summary>
        /// Converts to UTC first, subtracts the epoch and drops fractional seconds through the
        /// cast; e.g. 1970-01-01 00:01:30.9 UTC gives 90. A DateTime of Unspecified kind is treated
        /// as local time by ToUniversalTime.
        /// </summary>
        public static long ConvertToUnixDate(DateTime date_time_convert)//unix date
        {
            DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, 0);

            return (long)(date_time_convert.ToUniversalTime() - Jan1st1970).TotalSeconds;
        }
        #endregion

        /// <summary>
        /// Directory of the file that holds the executing assembly, as a plain file system path.
        /// </summary>
        public static string GetAppPath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Same directory, but taken from CodeBase, so the result keeps CodeBase's URI form instead
        /// of being a plain path.
        /// </summary>
        public static string GetAppPathURI()
        {
            return Path.GetDirectoryName(
                Assembly.GetExecutingAssembly().GetName().CodeBase);
        }



        /// <summary>
        /// Downloads the resource with a GET request and returns its body as one string. Redirects
        /// are followed, and the system default proxy is used with the current user's credentials.
        /// </summary>
        public static string GetPage(string url)
        {
            WebResponse _currentWebResponse = null;
            Stream _currentStream = null;
            StreamReader _currentStreamReader = null;
            try
            {
                HttpWebRequest _currentRequest = (HttpWebRequest)HttpWebRequest.Create(url);

                _currentRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; IBP; .NET CLR 2.0.50727)";
                // A fresh container that holds at most one cookie lets a cookie set during
                // redirects be sent back within this single request; nothing is kept between
                // calls.
                _currentRequest.CookieContainer = new CookieContainer(1);

                _currentRequest.AllowAutoRedirect = true;
                _currentRequest.Proxy = WebProxy.GetDefaultProxy();
                _currentRequest.Proxy.Credentials = CredentialCache.DefaultCredentials;
            
                _currentWebResponse = _currentRequest.GetResponse();
                _currentStream = _currentWebResponse.GetResponseStream();



                string s = "";
                _currentStreamReader = new StreamReader(_currentStream);
           
                string line;
                // ReadLine strips line terminators, so a multi-line body comes back with its lines
                // run together.
                while ((line = _currentStreamReader.ReadLine()) != null)
                {
                    s += line;
                }
          

                return s;
            }
            catch (WebException _exc)
            {
                Console.WriteLine("Can't download:" + _exc);
                throw new WebException(_exc.Message);
            }
            catch (IOException _ioExc)
            {
                // I/O errors during reading are rethrown as a plain Exception with the same
                // message.
                Console.WriteLine("Can't download:" + _ioExc);
                throw new Exception(_ioExc.Message);
            }
            finally
            {
                // Closes in reverse order of opening; each object is checked for null because a
                // failure can happen before it was assigned.
                if (_currentStreamReader != null)
                    _currentStreamReader.Close();
                if (_currentStream != null)
                    _currentStream.Close();
                if (_currentWebResponse != null)
                    _currentWebResponse.Close();
            }


        }

        /// <summary>
        /// Asks Windows whether any Internet connection is present; when there is none, it shows a
        /// modal error box before returning false, so it should only be called where a UI dialog is
        /// acceptable.
        /// </summary>
        public static bool CheckConnection()
        {
            bool connected ;
            int desc;
            connected = InternetGetConnectedState(out desc, 0);

            if (!connected)
            {
                string ErrorMessage = "Connection Error!. Please check your Internet connection.";

                MessageBox.Show(ErrorMessage, "Internet connection Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
            return connected;

        }




        /// <summary>
        /// Sends dataStr as a URL-encoded form body, waits for the response and discards it. The
        /// body is encoded as ASCII, so the caller must already have percent-encoded any non-ASCII
        /// characters, or they become '?'.
        /// </summary>
        public static void SendPostReq(string url, string dataStr)
        {
            ASCIIEncoding ascii = new ASCIIEncoding();

            byte[] postBytes = ascii.GetBytes(dataStr);

            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            // ContentLength has to be set before the request stream is opened, and it must match
            // the number of bytes written.
            request.ContentLength = postBytes.Length;
            Stream postStream = request.GetRequestStream();
            postStream.Write(postBytes, 0, postBytes.Length);
            postStream.Close();
            // Getting the response is what completes the request, and closing it releases the
            // connection.
            request.GetResponse().Close();

        }



        #region Strings

        /// <summary>
        /// True only when the trimmed text parses as a 32-bit int; e.g. ' 42 ' passes, while '4.2'
        /// and '3000000000' fail. A null string makes Trim throw NullReferenceException, which is
        /// not caught.
        /// </summary>
        public static bool IsNumeric(string str)
        {
            try
            {
                str = str.Trim();
                int.Parse(str);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
        }

        /// <summary>
        /// Parsing uses the current culture, so the accepted decimal separator depends on machine
        /// settings.
        /// </summary>
        public static bool IsFloat(string str)
        {
            try
            {
                str = str.Trim();
                float.Parse(str);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }


        
        public static bool IsEmail(string str)
        {
            string pattern = @"^[A-Za-z0-9_\-\.]+@(([A-Za-z0-9\-])+\.)+([A-Za-z\-])+$";
            Match m = Regex.Match(str,
              pattern,
              RegexOptions.Compiled);
            return m.Success;
        }


        public static bool IsFullEmail(string s)
        {
            //the '\s+<' is to accept emails written like "Name <address>"


            string pattern = @"^[a-zA-Z]+(([\'\,\.\- ][a-zA-Z ])?[a-zA-Z]*)*\s+<(\w[-._\w]*\w@\w[-._\w]*\w\.\w{2,3})>$|^(\w[-._\w]*\w@\w[-._\w]*\w\.\w{2,3})$";
            Match m = Regex.Match(s,
              pattern,
              RegexOptions.Compiled);
            return m.Success;

        }
        

        public static string GetHost(string url)
        {
            string RegularExpressionPattern = @"(?:(?<protocol>http(?:s?)|ftp)(?:\:\/\/))(?:(?<usrpwd>\w+\:\w+)(?:\@))?(?<domain>[^/\r\n\:]+)?(?<port>\:\d+)?(?<path>(?:\/.*)*\/)?(?<filename>.*?\.(?<ext>\w{2,4}))?(?<qrystr>\??(?:\w+\=[^\#]+)(?:\&?\w+\=\w+)*)*(?<bkmrk>\#.*)?";
      

             

            RegexOptions rOptions = RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase;

            Regex r = new Regex(RegularExpressionPattern, rOptions);
            MatchCollection matches = r.Matches(url);

            if (matches.Count > 0)
            {
                return matches[0].Groups["domain"].Value;
            }
            else return null;

        }

        public static bool isUrl(string url)
        {
            string Pattern = @"^(ht|f)tp(s?)\:\/\/[a-zA-Z0-9\-\._]+(\.[a-zA-Z0-9\-\._]+){2,}(\/?)([a-zA-Z0-9\-\.\?\,\'\/\\\+&%\$#_]*)?$";

            Match m = Regex.Match(url,
              Pattern,
              RegexOptions.Compiled);
            return m.Success;
        }

        //arguments: (us-ascii characters string)
        public static string StripHTML(string html)
        {
            // Removes each shortest run from < to the next >, newlines included. Text with a stray
            // < loses everything up to the next >, and HTML entities stay encoded (DecodeHtml
            // handles those).
            string Pattern = "<(.|\n)*?>";
            return Regex.Replace(html, Pattern, string.Empty);
        }



        /// <summary>
        /// UrlEncodeUnicode writes spaces as + and non-ASCII characters as %uXXXX, and a literal +
        /// in the input is already encoded as %2b, so the replacement turns only spaces into %20.
        /// </summary>
        public static string EncodeUrl(string str)
        {
            str = HttpUtility.UrlEncodeUnicode(str);
         
            return str.Replace("+", "%20");
        }

        //arguments: (string UrlEncode product by UrlEncodeUnicode)
        public static string DecodeUrl(string str)
        {
            // UrlDecode also turns + into a space and reads the %uXXXX form, so it reverses
            // EncodeUrl.
            return  HttpUtility.UrlDecode(str);
        }


        //arguments: (string )
        public static string DecodeHtml(string str)
        {
            return HttpUtility.HtmlDecode(str);
        }

        #endregion

        #region Encode/Decode 64bit
        /// <summary>
        /// Sizes the buffer as length*4/3, rounded up to a multiple of 4; e.g. 5 bytes give 6.67,
        /// truncated to 6 and padded to 8, which matches the 8 characters ToBase64CharArray writes.
        /// </summary>
        public static string Base64EncodeBytes(byte[] inputBytes)
        {
            long outputLength = (long)(inputBytes.Length * 4d / 3d);
            // Pad to the next multiple of 4 characters
            if (outputLength % 4 != 0)
                outputLength += 4 - (outputLength % 4);
            char[] outputChars = new char[outputLength];
            Convert.ToBase64CharArray(inputBytes, 0, inputBytes.Length, outputChars, 0);
            return new string(outputChars);
        }

        public static byte[] Base64DecodeString(string inputStr)
        {
            // Decodes the whole string; invalid Base64 makes the framework throw FormatException.
            return Convert.FromBase64CharArray(inputStr.ToCharArray(), 0, inputStr.Length);
        }
        #endregion

        #region SerializeObjects
        /// <summary>
        /// Writes obj with BinaryFormatter to a file that is created or overwritten; every type in
        /// the object graph must be serializable.
        /// </summary>
        public static void SaveObj(string file, Object obj)
        {

            FileStream stream = File.Create(file);
            BinaryFormatter formatter = new BinaryFormatter();
            try
            {
                formatter.Serialize(stream, obj);
            }
            finally
            {
                stream.Close();
            }
        }

        /// <summary>
        /// Reads back an object graph written by SaveObj, and the caller casts the result to the
        /// expected type. The stream is closed even when deserialization throws.
        /// </summary>
        public static object RestoreObj(string file)
        {
            FileStream stream = File.OpenRead(file);
            BinaryFormatter formatter = new BinaryFormatter();
            object obj;
            try
            {
                obj = formatter.Deserialize(stream);
            }
            finally
            {
                stream.Close();
            }
            return obj;
        }
        #endregion

        #region Utils
        /// <summary>
        /// Joins each element's text with the delimiter; e.g. {1,2,3} with ',' gives "1,2,3", and a
        /// null element adds nothing. TrimEnd removes the trailing delimiter, but it also removes
        /// delimiters that end the last element or trailing empty elements. A null collection gives
        /// an empty string.
        /// </summary>
        public static string ConvertCollectionToDelStr(ICollection theCollection, char delimiter)
        {
            if (theCollection != null)
            {
                string temp = "";
                foreach (object o in theCollection)
                {
                    temp += o + "" + delimiter;
                }
                return temp.TrimEnd(delimiter);
            }
            return String.Empty;
        }
        #endregion
                  
        #region IsEmpty
        /// <summary>
        /// True only for a string that contains at least one non-whitespace character.
        /// </summary>
        public static bool isNotEmpty(string input)
        {
            return input != null && !input.Equals(string.Empty) && input.Trim().Length > 0;
        }

        /// <summary>
        /// Null, empty and whitespace-only strings count as empty; this is the exact negation of
        /// isNotEmpty.
        /// </summary>
        public static bool isEmpty(string input)
        {
            return input == null ||  input.Equals(string.Empty) || input.Trim().Length == 0;
        }
        #endregion
     


        #region RegSvr
        /// <summary>
        /// Starts regsvr32 with the quoted path and /s, so no dialog is shown. Quotes inside the
        /// path are removed first so they cannot break the quoting, and a null path gives an empty
        /// quoted argument. It returns as soon as the process starts, without waiting for it or
        /// checking its result.
        /// </summary>
        public static void RegSvr(string es_path)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("\"");
            sb.Append(es_path == null ? null : es_path.Replace("\"", string.Empty));
            sb.Append("\" /s");

            System.Diagnostics.Process.Start("regsvr32.exe", sb.ToString());

        }

        #endregion
    }
}
