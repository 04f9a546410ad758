/*
 * Checks a mIRC installation against a signed manifest file. The file starts with a
 * length-prefixed RSA signature over everything after it, checked with SHA-256. After the
 * signature matches, the reader rewinds to just past the signature and parses the manifest. The
 * manifest holds an optional title-bar prefix, compared with the running window's $titlebar, then
 * entries. Each entry has an encoded file name, a 32-byte SHA-256 hash and a flag saying whether
 * the script must be loaded. The first failed check is returned as a message, and null means every
 * check passed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace SignatureVerifier
{
    /// <summary>
    /// Inputs for VerifySignatures: the directory that the signature file name and every manifest
    /// file name are resolved against, the key DecodeString uses, and the RSA key the signature is
    /// checked with.
    /// </summary>
    public struct SignatureVerifyParameters
    {
        public string MircDirectory;
        public string SignatureFileName;
        public byte[] FilesEncodingKey;
        public RSAParameters RSAParameters;
    };

    public class SignatureVerifier
    {
        /// <summary>
        /// Verifies list of files using RSA cryptography.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns>Returns error message or null if no error was encountered.</returns>
        public string VerifySignatures(SignatureVerifyParameters parameters)
        {
            string signatureFilePath = Path.Combine(parameters.MircDirectory, parameters.SignatureFileName);
            if (!File.Exists(signatureFilePath)) {
                return string.Format("Signatures file \"{0}\" does not exists!", signatureFilePath);
            }

            using (var rsa = new RSACryptoServiceProvider()) {
                using (var fs = File.OpenRead(signatureFilePath)) {
                    using (var br = new BinaryReader(fs))
                    using (var sha = SHA256Managed.Create())
                    using (var ms = new MemoryStream()) {
                        // Keeps the imported key from being stored in the key container once the
                        // provider is disposed.
                        rsa.PersistKeyInCsp = false;
                        rsa.ImportParameters(parameters.RSAParameters);

                        // Read and verify the signature.
                        ushort signatureLength = br.ReadUInt16();
                        // BinaryReader reads the length as a little-endian UInt16, so a signature
                        // can be at most 65535 bytes.
                        byte[] signature = br.ReadBytes(signatureLength);
                        long fileDataStartPos = fs.Position;
                        // Everything from here to the end of the file is the signed data, so the
                        // whole manifest is covered; CopyTo leaves fs at the end, which is why the
                        // position is saved above and restored before parsing.
                        fs.CopyTo(ms);
                        if (!rsa.VerifyData(ms.ToArray(), sha, signature)) {
                            return "Data signature mismatch!";
                        }

                        // Reset seek position and continue.
                        fs.Seek(fileDataStartPos, SeekOrigin.Begin);

                        // Read and verify mIRC title bar prefix.
                        ushort mircTitleBarPrefixLength = br.ReadUInt16();
                        // A zero length skips the title-bar check. The prefix is UTF-16LE, so the
                        // length counts bytes: 10 bytes give a 5-character prefix, while the
                        // window's reply is decoded as UTF-8.
                        if (mircTitleBarPrefixLength > 0) {
                            string titleBarPrefixText = Encoding.Unicode.GetString(br.ReadBytes(mircTitleBarPrefixLength));
                            byte[] mircTitleBarResult;
                            int mircTitleBarLength;
                            if (!MircSendMessageClient.EvaluateExpression("$titlebar", out mircTitleBarResult, out mircTitleBarLength)) {
                                return "Could not read mIRC titlebar contents!";
                            }
                            string titleBarText = Encoding.UTF8.GetString(mircTitleBarResult, 0, mircTitleBarLength);
                            if (!titleBarText.StartsWith(titleBarPrefixText)) {
                                // Shows the title bar cut to the prefix length; for example, title
                                // "abcdef" against prefix "xyz" reports 'abc'.
                                return string.Format("mIRC title bar prefix mismatch - '{0}' instead of '{1}'",
                                    (titleBarText.Length > 0 ? titleBarText.Substring(0, Math.Min(titleBarText.Length, titleBarPrefixText.Length)) : ""),
                                    titleBarPrefixText);
                            }
                        }

                        // Loaded scripts are fetched once, before the entries, and a null list
                        // means an evaluation call to the window failed.
                        List<string> loadedMircScripts = GetLoadedMircScripts();
                        if (loadedMircScripts == null) {
                            return "Could not enumarate loaded mIRC scripts!";
                        }
                        ushort signHashItemsCount = br.ReadUInt16();
                        for (int i = 0; i < signHashItemsCount; i++) {
                            ushort fileNameLength = br.ReadUInt16();
                            string fileName = DecodeString(br.ReadBytes(fileNameLength), parameters.FilesEncodingKey);
                            // 32 bytes is the SHA-256 digest size; the same sha instance used for
                            // the signature hashes each file.
                            byte[] fileHash = br.ReadBytes(32);
                            bool shouldBeLoaded = br.ReadBoolean();
                            string filePath = Path.Combine(parameters.MircDirectory, fileName);
                            if (!File.Exists(filePath)) {
                                return string.Format("File \"{0}\" does not exists!", filePath);
                            }
                            using (FileStream currentFs = File.OpenRead(filePath)) {
                                if (!CompareByteArrays(sha.ComputeHash(currentFs), fileHash)) {
                                    return string.Format("File \"{0}\" hash mismatch!", fileName);
                                }
                            }
                            // Contains compares exact, case-sensitive strings, so the decoded
                            // manifest name must match the name GetLoadedMircScripts returns
                            // character for character.
                            if (shouldBeLoaded && !loadedMircScripts.Contains(fileName)) {
                                return string.Format("Script \"{0}\" is not loaded!", fileName);
                            }
                        }
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Each byte has 32 subtracted, wrapping within a byte, and is then XORed with every key
        /// byte. For example, 0x41 with key {0x01,0x02} gives 0x21, then 0x23, then 0x22, appended
        /// as one char.
        /// </summary>
        private string DecodeString(byte[] encodedString, byte[] key)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < encodedString.Length; i++) {
                byte c = (byte)(encodedString[i] - 32);
                for (int j = key.Length - 1; j >= 0; j--) {
                    c ^= key[j];
                }
                builder.Append(Convert.ToChar(c));
            }

            return builder.ToString();
        }


        /// <summary>
        /// Checks the lengths first, then returns false at the first differing byte.
        /// </summary>
        private bool CompareByteArrays(byte[] a, byte[] b)
        {
            if (a.Length != b.Length) {
                return false;
            }
            for (int i = 0; i < a.Length; i++) {
                if (a[i] != b[i]) {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// First asks for $script(0) and parses the reply as an int, which throws if the reply is
        /// not a number. It then builds one expression joining every $script(n) with "|" inside
        /// $replace with $mircdir and $() as its other arguments. For count 2 this is
        /// "$replace($+($script(1),|,$script(2)),$mircdir,$())". The reply is split on '|' into
        /// names. A count of 0 gives an empty list.
        /// </summary>
        private List<string> GetLoadedMircScripts()
        {
            byte[] result;
            int resultLength;
            if (!MircSendMessageClient.EvaluateExpression("$script(0)", out result, out resultLength)) {
                return null;
            }

            var loadedScripts = new List<string>();
            int count = int.Parse(Encoding.ASCII.GetString(result, 0, resultLength));
            if (count > 0) {
                StringBuilder command = new StringBuilder();
                command.Append("$replace($+(");
                for (int i = 1; i <= count; i++) {
                    if (i > 1 && i <= count) {
                        command.Append(",|,");
                    }
                    command.Append(string.Format("$script({0})", i));
                }
                command.Append("),$mircdir,$())");
                if (!MircSendMessageClient.EvaluateExpression(command.ToString(), out result, out resultLength)) {
                    return null;
                }

                foreach (var loadedScript in Encoding.UTF8.GetString(result, 0, resultLength).Split('|')) {
                    loadedScripts.Add(loadedScript);
                }
            }

            return loadedScripts;
        }
    }
}
