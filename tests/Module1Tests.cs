/*
 * Checks Module1's static helpers: hex parsing, digit and number checks, mapping encrypted file
 * names to plain ones, and an encrypt-then-decrypt round trip in a temp folder.
 */
using System.IO;
using System.Text;
using Xunit;

public class Module1Tests
{
    [Fact]
    public void HexStringsParseWithAndWithoutPrefix()
    {
        Assert.Equal(0x14028180u, Module1.HexStr0x2Int("0x14028180"));
        Assert.Equal(0xABCDu, Module1.HexStr0x2Int("abCD"));
        // Any non-hex character makes the result uint.MaxValue; the 0x prefix and letter case make
        // no difference.
        Assert.Equal(uint.MaxValue, Module1.HexStr0x2Int("0x12G4"));
    }

    [Fact]
    public void DigitsAndDoubles()
    {
        Assert.True(Module1.IsDigital("0123"));
        Assert.False(Module1.IsDigital("12a"));
        Assert.True(Module1.IsDouble("-12.5"));
        Assert.False(Module1.IsDouble("1-2"));
    }

    [Fact]
    public void DecryptedFileNames()
    {
        Assert.Equal("prog.clth", Module1.Dec_fileName("prog.clth.enc"));
        Assert.Equal("prog.clth", Module1.Dec_fileName("prog.enc"));
        Assert.Equal("prog.clth", Module1.Dec_fileName("prog.encp"));
        Assert.Equal("prog.cts", Module1.Dec_fileName("prog.cts.enc"));
        // A .xml name has no encrypted form and gives an empty result.
        Assert.Equal("", Module1.Dec_fileName("prog.xml"));
    }

    [Fact]
    public void EncryptThenDecryptGivesTheProgramBack()
    {
        string dir = Path.Combine(Path.GetTempPath(), "m1_" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string plain = Path.Combine(dir, "prog.clth");
        string text = "<TestProgram name=\"p\"><TestItem><TestType>BarCodeInfo</TestType></TestItem></TestProgram>";
        File.WriteAllText(plain, text, Encoding.ASCII);

        Assert.True(Module1.Encrypt_file(plain));
        // Encryption writes a new file beside the plain one, with .enc added to its name.
        Assert.NotEqual(text, File.ReadAllText(plain + ".enc"));
        File.Delete(plain);
        // Decryption restores the .clth name by dropping .enc.
        Assert.True(Module1.Decrypt_file(plain + ".enc"));
        Assert.Equal(text, File.ReadAllText(plain));
        Assert.False(Module1.Decrypt_file(Path.Combine(dir, "missing.enc")));
        Directory.Delete(dir, true);
    }
}
