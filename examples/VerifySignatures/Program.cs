/*
 * Checks a signed folder from the command line and prints the verifier's error text, or OK. A
 * MircStandIn is started with the given title bar and loaded scripts. SignatureVerifier then runs
 * against the folder with the RSA public key and the file-name key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using SignatureVerifier;
using Stubs.Mirc;

namespace VerifySignatures
{
    /// <summary>
    /// Verifies a signed mIRC folder against the mIRC stand-in, started with the given title bar
    /// and loaded scripts.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // Exit codes are 2 for too few arguments, 1 when verification returns an error and 0
            // when it returns null.
            if (args.Length < 5) {
                Console.Error.WriteLine("Usage: VerifySignatures.exe <mircDirectory> <signatureFileName> <publicKeyXmlFile> <filesEncodingKeyHex> <titleBar> [loadedScript ...]");
                return 2;
            }
            // Arguments after the fifth are loaded script paths relative to the folder; with none,
            // the array is empty.
            var loadedScripts = new string[args.Length - 5];
            Array.Copy(args, 5, loadedScripts, 0, loadedScripts.Length);
            // Two hex digits make each byte, so "0a0b" gives two bytes; an odd last digit is
            // dropped by the integer division.
            var filesEncodingKey = new byte[args[3].Length / 2];
            for (int i = 0; i < filesEncodingKey.Length; i++) {
                filesEncodingKey[i] = Convert.ToByte(args[3].Substring(2 * i, 2), 16);
            }

            // The verifier's title-bar and loaded-script checks need MircStandIn registered until
            // it returns.
            using (new MircStandIn(args[0], args[4], loadedScripts))
            using (var rsa = new RSACryptoServiceProvider()) {
                rsa.FromXmlString(File.ReadAllText(args[2]));
                string error = new SignatureVerifier.SignatureVerifier().VerifySignatures(new SignatureVerifyParameters {
                    MircDirectory = args[0],
                    SignatureFileName = args[1],
                    FilesEncodingKey = filesEncodingKey,
                    RSAParameters = rsa.ExportParameters(false),
                });
                Console.WriteLine(error ?? "OK");
                return error == null ? 0 : 1;
            }
        }
    }
}
