using System;
using System.Text;
using FendeNor.Utils;

// Example: calls a few of FendeNorUtils' methods on the address and the text given on the command line.
// usage: Example.exe <address> <text>
class Program
{
    static void Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: Example.exe <address> <text>");
            return;
        }
        string url = args[0], text = args[1];
        Console.WriteLine("isUrl:        " + BaseUtils.isUrl(url));
        Console.WriteLine("GetHost:      " + BaseUtils.GetHost(url));
        Console.WriteLine("EncodeUrl:    " + BaseUtils.EncodeUrl(text));
        Console.WriteLine("IsEmail:      " + BaseUtils.IsEmail(text));
        Console.WriteLine("IsNumeric:    " + BaseUtils.IsNumeric(text));
        Console.WriteLine("Base64:       " + BaseUtils.Base64EncodeBytes(Encoding.UTF8.GetBytes(text)));
        Console.WriteLine("StripHTML:    " + BaseUtils.StripHTML(text));
        string secret = DataProtection.Encrypt(text, DataProtection.Store.User);
        Console.WriteLine("Encrypt:      " + secret);
        Console.WriteLine("Decrypt:      " + DataProtection.Decrypt(secret, DataProtection.Store.User));
        Console.WriteLine("Connected:    " + BaseUtils.CheckConnection());
    }
}
