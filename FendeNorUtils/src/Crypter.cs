/*
 * Protects and unprotects strings with the Windows Data Protection API in crypt32, so the text can
 * be recovered only by the same user account, or, with Store.Machine, by any account on the same
 * computer. Encrypt turns the text into UTF-8, copies it and a fixed entropy value into unmanaged
 * blobs, calls the API with UI forbidden and returns the result as Base64; Decrypt reverses each
 * step. Both return an empty string on any failure instead of throwing. Input blobs are freed with
 * FreeHGlobal in finally, and the output blob allocated by the API is released with LocalFree when
 * it is copied out.
 */
using System.Runtime.InteropServices;
using System.Security;

using System;
using System.Text;

using System.Security.Cryptography;

/// <summary>
/// A second set of crypt32 and kernel32 bindings, declared outside the namespace, that takes its
/// flags as the DataProtection enum; DataProtection itself calls its nested NativeMethods.
/// </summary>
[SuppressUnmanagedCodeSecurity]
internal class NativeCrypt
{
    /// <summary>
    /// Same layout as the DATA_BLOB structure: a byte count followed by a pointer to the bytes.
    /// </summary>
    public struct NativeDataBlob
    {
        public int size;
        public IntPtr data;
    }

    /// <summary>
    /// Fields in the order of CRYPTPROTECT_PROMPTSTRUCT: struct size, prompt flags, parent window
    /// handle and a wide-string caption.
    /// </summary>
    public struct PromptStruct
    {
        public int size;
        public int flags;
        public IntPtr parent;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string caption;
    }   


    [DllImport("crypt32")]
    public static extern bool CryptProtectData(
        ref NativeDataBlob dataIn,
        string szDataDescr,
        IntPtr optionalEntropy,
        IntPtr pvReserved,
        IntPtr pPrompt,
        FendeNor.Utils.DataProtection.CryptProtectDataFlags dwFlags,
        ref NativeDataBlob dataOut
        );

    [DllImport("crypt32")]
    public static extern bool CryptUnprotectData(
        ref NativeDataBlob dataIn,
        StringBuilder szDataDescr,
        IntPtr optionalEntropy,
        IntPtr pvReserved,
        IntPtr pPrompt,
        FendeNor.Utils.DataProtection.CryptProtectDataFlags dwFlags,
        ref NativeDataBlob dataOut
        );

    [DllImport("Kernel32.dll")]
    public static extern IntPtr LocalFree(IntPtr hMem); // release data HeapAlloc

}

namespace FendeNor.Utils
{
    public sealed class DataProtection
    {
        /// <summary>
        /// Machine lets any account on the computer decrypt the data; User ties it to the current
        /// user.
        /// </summary>
        public enum Store { Machine = 0, User = 1 };

        /// <summary>
        /// Values of the CRYPTPROTECT_UI_FORBIDDEN and CRYPTPROTECT_LOCAL_MACHINE flags; with the
        /// first set, the call fails instead of showing a prompt.
        /// </summary>
        private const int CryptProtectUiForbidden = 1;
        private const int CryptProtectLocalMachine = 4;

        internal enum CryptProtectDataFlags { UiForbidden = CryptProtectUiForbidden, LocalMachine = CryptProtectLocalMachine }
    
        #region P/Invoke
        private class NativeMethods
        {
            [DllImport("crypt32", CharSet = CharSet.Auto)]
            public static extern bool CryptProtectData(ref DataBlob pPlainText, string szDescription,
                ref DataBlob pEntropy, IntPtr pReserved, IntPtr pPrompt, int dwFlags, ref DataBlob pCipherText);

            [DllImport("crypt32", CharSet = CharSet.Auto)]
            public static extern bool CryptUnprotectData(ref DataBlob pCipherText, StringBuilder szDescription,
                ref DataBlob pEntropy, IntPtr pReserved, IntPtr pPrompt, int dwFlags, ref DataBlob pPlainText);

            [DllImport("kernel32")]
            public static extern IntPtr LocalFree(IntPtr hMem);

            public struct DataBlob
            {
                public int size;
                public IntPtr data;
            }
        }
        #endregion

        #region Definitions
        /// <summary>
        /// Extra bytes mixed into the protection. Data protected with them can be unprotected only
        /// by passing the same bytes, so changing this string makes all earlier ciphertext
        /// unreadable.
        /// </summary>
        private class EntropyHolder
        {
            public static readonly byte[] entropy = Encoding.ASCII.GetBytes(
              "B0D125B7-967E-4f94-9305-A6F9AF56A19A");
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Private so that the class is used only through its static methods.
        /// </summary>
        private DataProtection()
        {

        }
        #endregion

        #region Encrypt
        /// <summary>
        /// Returns Base64 of the protected bytes, or an empty string when the native call fails or
        /// anything throws (e.g. a null data string), because the catch swallows every exception.
        /// </summary>
        public static string Encrypt(string data, Store store)
        {
            string result = "";

            NativeMethods.DataBlob clearText = default(NativeMethods.DataBlob);
            NativeMethods.DataBlob entropy = default(NativeMethods.DataBlob);
            NativeMethods.DataBlob cipherText = default(NativeMethods.DataBlob);

            try
            {
                // UI forbidden is always set, and the local-machine bit is added only for
                // Store.Machine; e.g. Machine gives 1|4 = 5, and User gives 1.
                int flags = CryptProtectUiForbidden |
                    (store == Store.Machine ? CryptProtectLocalMachine : 0);
                CopyBytesToMemory(ref clearText, Encoding.UTF8.GetBytes(data));
                CopyBytesToMemory(ref entropy, EntropyHolder.entropy);


                // CryptProtectData allocates the cipherText buffer itself and stores its address
                // and size in the blob.
                if (NativeMethods.CryptProtectData(ref clearText, "", ref entropy,
                    IntPtr.Zero, IntPtr.Zero, flags, ref cipherText))
                {
                    // Also frees the cipher buffer that the API allocated.
                    byte[] buffer = CopyBytesFromMemory(ref cipherText);
                    if (buffer != null)
                        result = Convert.ToBase64String(buffer);


                }
            }
            catch { }
            finally
            {
                // Free all allocated structures
                if (clearText.data != IntPtr.Zero)
                    Marshal.FreeHGlobal(clearText.data);
                if (entropy.data != IntPtr.Zero)
                    Marshal.FreeHGlobal(entropy.data);
            }

            return result;
        }
        #endregion

        #region Decrypt
        /// <summary>
        /// Expects Encrypt's Base64 output. Invalid Base64, a null string, different entropy, or
        /// data protected for another user all end in an empty string.
        /// </summary>
        public static string Decrypt(string data, Store store)
        {
            string result = "";

            NativeMethods.DataBlob cipherText = default(NativeMethods.DataBlob);
            NativeMethods.DataBlob entropy = default(NativeMethods.DataBlob);
            NativeMethods.DataBlob clearText = default(NativeMethods.DataBlob);

            try
            {
                int flags = CryptProtectUiForbidden |
                    (store == Store.Machine ? CryptProtectLocalMachine : 0);
                byte[] buffer = Convert.FromBase64String(data);
                CopyBytesToMemory(ref cipherText, buffer);
                CopyBytesToMemory(ref entropy, EntropyHolder.entropy);

                // Passing null for the description means the stored description is not returned.
                if (NativeMethods.CryptUnprotectData(ref cipherText, null, ref entropy,
                    IntPtr.Zero, IntPtr.Zero, flags, ref clearText))
                {
                    // Copies out the plaintext buffer that CryptUnprotectData allocated, and frees
                    // it with LocalFree.
                    byte[] clearBytes = CopyBytesFromMemory(ref clearText);
                    if (clearBytes != null)
                        result = Encoding.UTF8.GetString(clearBytes);
                }
            }
            catch { }
            finally
            {
                // Free all allocated structures
                if (cipherText.data != IntPtr.Zero)
                    Marshal.FreeHGlobal(cipherText.data);
                if (entropy.data != IntPtr.Zero)
                    Marshal.FreeHGlobal(entropy.data);
            }

            return result;
        }
        #endregion

        #region Memory Methods
        /// <summary>
        /// Allocates unmanaged memory with AllocHGlobal, copies the bytes into it and records their
        /// count. The caller must release blob.data with FreeHGlobal, as Encrypt and Decrypt do in
        /// finally.
        /// </summary>
        private static void CopyBytesToMemory(ref NativeMethods.DataBlob blob, byte[] bytes)
        {
            blob.size = bytes.Length;
            blob.data = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, blob.data, bytes.Length);
        }

        /// <summary>
        /// Copies size bytes out of a blob that the API allocated and frees it with LocalFree, so
        /// it must be called only once per blob and only for API-allocated memory. A zero pointer
        /// returns null.
        /// </summary>
        private static byte[] CopyBytesFromMemory(ref NativeMethods.DataBlob blob)
        {
            if (blob.data == IntPtr.Zero)
                return null;

            byte[] bytes = new byte[blob.size];
            Marshal.Copy(blob.data, bytes, 0, blob.size);
            NativeMethods.LocalFree(blob.data);
            return bytes;
        }
        #endregion

       
    }
}
