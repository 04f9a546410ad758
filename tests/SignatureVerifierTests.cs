/*
 * Tests SignatureVerifier with xUnit. Each test instance gets a new temporary folder with one
 * script, one text file and a files.sig signed by a new 1024-bit RSA key, and Dispose deletes it
 * all. Most tests start a MircStandIn with a chosen title bar and loaded scripts and then run the
 * verifier with the matching public key. They expect null on success, or the exact text of each
 * failed check. The last test drives MircSendMessageClient against MircStandIn directly.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using SignatureVerifier;
using Stubs.Mirc;
using Xunit;

namespace Tests
{
    public class SignatureVerifierTests : IDisposable
    {
        /// <summary>
        /// Sign folds these bytes into one by XOR, and the same array is passed to the verifier.
        /// </summary>
        private static readonly byte[] FilesEncodingKey = { 0x5A, 0x13 };
        /// <summary>
        /// A random name under the temp folder keeps each test instance's files apart.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024);

        public SignatureVerifierTests()
        {
            Directory.CreateDirectory(Path.Combine(directory, "scripts"));
            File.WriteAllText(Path.Combine(directory, "scripts/a.mrc"), "on *:start:{ }");
            File.WriteAllText(Path.Combine(directory, "readme.txt"), "notes");
            // Signing comes after both files are written, because their hashes go into the signed
            // data.
            Sign();
        }

        public void Dispose()
        {
            rsa.Dispose();
            Directory.Delete(directory, true);
        }

        /// <summary>
        /// Writes files.sig: title bar prefix "mIRC", then scripts/a.mrc (must be loaded) and
        /// readme.txt (need not be), names in the file-name encoding, all signed.
        /// </summary>
        private void Sign()
        {
            // Every key byte is XORed together: a key of 0x01, 0x03 would fold to 0x02.
            byte foldedKey = 0;
            foreach (byte keyByte in FilesEncodingKey) {
                foldedKey ^= keyByte;
            }
            // The signed data is, in order: a ushort byte count and the UTF-16 prefix, then a
            // ushort entry count. Each entry then has a ushort name length in characters, the
            // encoded name bytes, the 32-byte SHA-256 of the file contents and a one-byte bool for
            // must-be-loaded.
            var data = new MemoryStream();
            using (var writer = new BinaryWriter(data))
            using (var sha = SHA256.Create()) {
                byte[] prefix = Encoding.Unicode.GetBytes("mIRC");
                writer.Write((ushort)prefix.Length);
                writer.Write(prefix);
                writer.Write((ushort)2);
                foreach (var item in new[] { Tuple.Create("scripts/a.mrc", true), Tuple.Create("readme.txt", false) }) {
                    writer.Write((ushort)item.Item1.Length);
                    foreach (char c in item.Item1) {
                        // Each character is XORed with the folded key, cut to a byte, and has 32
                        // added, wrapping past 255. With a fold of 0x02, 'a' (0x61) becomes 0x63
                        // and then 0x83.
                        writer.Write((byte)((byte)(c ^ foldedKey) + 32));
                    }
                    writer.Write(sha.ComputeHash(File.ReadAllBytes(Path.Combine(directory, item.Item1))));
                    writer.Write(item.Item2);
                }
            }
            // files.sig holds a ushort signature length, the signature, then the exact bytes it
            // covers.
            byte[] signature = rsa.SignData(data.ToArray(), SHA256.Create());
            using (var writer = new BinaryWriter(File.Create(Path.Combine(directory, "files.sig")))) {
                writer.Write((ushort)signature.Length);
                writer.Write(signature);
                writer.Write(data.ToArray());
            }
        }

        /// <summary>
        /// Parameters are built as in the console tool, with this test's public key; the signature
        /// file name is relative to the folder.
        /// </summary>
        private string Verify(string signatureFileName = "files.sig")
        {
            return new SignatureVerifier.SignatureVerifier().VerifySignatures(new SignatureVerifyParameters {
                MircDirectory = directory,
                SignatureFileName = signatureFileName,
                FilesEncodingKey = FilesEncodingKey,
                RSAParameters = rsa.ExportParameters(false),
            });
        }

        [Fact]
        public void SignedFilesWithLoadedScriptPass()
        {
            // The signed script is the second loaded one, so the verifier's lookup has to go past
            // the first.
            using (new MircStandIn(directory, "mIRC - status", "other.mrc", "scripts/a.mrc")) {
                Assert.Null(Verify());
            }
        }

        [Fact]
        public void EachFailureIsReported()
        {
            // No MircStandIn runs here: a missing signature file is reported before the title bar
            // is read, and an existing file then fails on reading the title bar.
            Assert.Equal($"Signatures file \"{Path.Combine(directory, "missing.sig")}\" does not exists!", Verify("missing.sig"));
            Assert.Equal("Could not read mIRC titlebar contents!", Verify());
            // Only as many characters as the signed prefix has are compared, so "xyzw!" is
            // reported as 'xyzw'.
            using (new MircStandIn(directory, "xyzw!", "scripts/a.mrc")) {
                Assert.Equal("mIRC title bar prefix mismatch - 'xyzw' instead of 'mIRC'", Verify());
            }
            using (new MircStandIn(directory, "mIRC", "other.mrc")) {
                Assert.Equal("Script \"scripts/a.mrc\" is not loaded!", Verify());
            }
            using (new MircStandIn(directory, "mIRC", "scripts/a.mrc")) {
                string readme = Path.Combine(directory, "readme.txt");
                // An appended character changes the hash. After the delete the error names the
                // full path, while the hash error uses the signed name.
                File.AppendAllText(readme, "!");
                Assert.Equal("File \"readme.txt\" hash mismatch!", Verify());
                File.Delete(readme);
                Assert.Equal($"File \"{readme}\" does not exists!", Verify());
                File.WriteAllText(readme, "notes");
                // Writing the original text back restores the hash, so verification passes again.
                Assert.Null(Verify());
                using (var signatureFile = File.OpenWrite(Path.Combine(directory, "files.sig"))) {
                    // The final byte is readme's must-be-loaded flag. Setting it to 1 leaves the
                    // file checks passing but breaks the RSA signature.
                    signatureFile.Seek(-1, SeekOrigin.End);
                    signatureFile.WriteByte(1);
                }
                Assert.Equal("Data signature mismatch!", Verify());
            }
        }

        [Fact]
        public void ExecCommandSetsTitleBar()
        {
            // The block stays mapped between the commands, as while the client holds it.
            using (new MircStandIn(directory, "mIRC"))
            using (System.IO.MemoryMappedFiles.MemoryMappedFile.CreateOrOpen("mIRC", 32767)) {
                // The longer text goes in first, so "short" comes back only if the second text is
                // read up to its own end and not into the rest of the first.
                Assert.True(MircSendMessageClient.ExecCommand("/titlebar a longer title"));
                Assert.True(MircSendMessageClient.ExecCommand("/titlebar short"));
                // Only resultLength bytes of the returned buffer are decoded.
                Assert.True(MircSendMessageClient.EvaluateExpression("$titlebar", out byte[] result, out int resultLength));
                Assert.Equal("short", Encoding.UTF8.GetString(result, 0, resultLength));
            }
        }
    }
}
