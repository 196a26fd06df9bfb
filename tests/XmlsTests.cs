/*
 * Exercises the native configuration calls in DotNetDll. Each test first calls StandIn.Open and
 * then loads the shared sample file, which fills the parameter table that Table reads back. Hash
 * and Crypt wrap the pointer and string handling around the hash and file encryption calls. Copy
 * gives the encryption tests a scratch copy so the sample itself is never rewritten. With
 * Chk_XMLSID on, whether a load succeeds depends on what was passed to Open.
 */
using System.IO;
using System.Security.Cryptography;
using BriteFen;
using Xunit;

/// <summary>
/// Loading XMLS configurations, their ID check, hash and encryption.
/// </summary>
public class XmlsTests
{
    private static string Sample { get { return ParametersTests.Sample; } }

    private static bool Load(string file, bool useDefault) { return ParametersTests.Load(file, useDefault); }

    private static string Table(int index) { return ParametersTests.Table(index); }

    /// <summary>
    /// The 64-byte buffer fits the largest digest, SHA512. The native call writes the real length
    /// into count and the array is cut to it, so type 2 returns 32 bytes.
    /// </summary>
    private static unsafe byte[] Hash(int type)
    {
        byte[] hash = new byte[64];
        int count = -1;
        fixed (byte* p = hash)
        {
            DotNetDll.GetXmlsHash(type, &count, p);
        }
        System.Array.Resize(ref hash, count);
        return hash;
    }

    private static unsafe string Crypt(bool encrypt, string file)
    {
        // Both calls take the path as an ANSI string and return the path of the file they wrote,
        // so calls can be chained or the result read directly.
        return StandIn.Text(encrypt ? DotNetDll.Encrypt_file(StandIn.Ansi(file)) : DotNetDll.Decrypt_file(StandIn.Ansi(file)));
    }

    private static string Copy()
    {
        // The name is fixed and the overwrite flag is set, so every call replaces the same temp
        // file.
        string file = Path.Combine(Path.GetTempPath(), "selsatia_test.xmls");
        File.Copy(Sample, file, true);
        return file;
    }

    [Fact]
    public void Load_TakesValuesOrDefaults()
    {
        StandIn.Open(StandIn.T2);
        Assert.True(Load(Sample, false));
        Assert.False(DotNetDll.isParametersEmpty());
        Assert.Equal(new[] { "0x0040", "120", "1234" }, new[] { Table(10), Table(11), Table(200) });
        // With useDefault true the same entries go back to their defaults rather than the file's
        // values, and index 200 reads 0.
        Assert.True(Load(Sample, true));
        Assert.Equal(new[] { "0x0030", "100", "0" }, new[] { Table(10), Table(11), Table(200) });
    }

    [Fact]
    public void Load_MissingOrMalformed_ChangesNothing()
    {
        StandIn.Open(StandIn.T2);
        Load(Sample, false);
        string bad = Path.Combine(Path.GetTempPath(), "selsatia_bad.xmls");
        // The unclosed element makes this XML malformed. Both it and a missing path must fail
        // without changing the table loaded just before.
        File.WriteAllText(bad, "<XMLS><Parameter Index=\"10\" Value=\"0x0001\"");
        Assert.False(Load(bad, false));
        Assert.False(Load(bad + ".missing", false));
        Assert.Equal("0x0040", Table(10));
        Assert.Equal(2, DotNetDll.getRandomAccessCount());
    }

    [Fact]
    public void Chk_XMLSID_RefusesOtherHardware()
    {
        // Changing this one value makes the sample's ID not match. With the check on, the load
        // fails and leaves the table empty; with it off, the same file loads.
        StandIn.Open(StandIn.T2.Replace("0x0A01", "0x0B02"));
        DotNetDll.set_Chk_XMLSID(true);
        Assert.False(Load(Sample, false));
        Assert.True(DotNetDll.isParametersEmpty());
        DotNetDll.set_Chk_XMLSID(false);
        Assert.True(Load(Sample, false));

        StandIn.Open(StandIn.T2);
        DotNetDll.set_Chk_XMLSID(true);
        Assert.True(Load(Sample, false));
    }

    [Fact]
    public void GetXmlsHash_EachType()
    {
        StandIn.Open(StandIn.T2);
        Load(Sample, false);
        string[] names = { "MD5", "SHA1", "SHA256", "SHA384", "SHA512" };
        for (int type = 0; type < names.Length; type++)
        {
            Assert.Equal(HashAlgorithm.Create(names[type]).ComputeHash(File.ReadAllBytes(Sample)), Hash(type));
        }
        // Type 5 is past the five known algorithms and yields no bytes.
        Assert.Empty(Hash(names.Length));
    }

    [Fact]
    public void EncryptedFile_DecryptsAndLoads()
    {
        StandIn.Open(StandIn.T2);
        string encrypted = Crypt(true, Copy());
        Assert.DoesNotContain("XMLS ID", File.ReadAllText(encrypted));
        Assert.Equal(File.ReadAllBytes(Sample), File.ReadAllBytes(Crypt(false, encrypted)));

        // Load accepts the encrypted file directly, and the hash afterwards is still over the
        // plain sample bytes.
        Assert.True(Load(encrypted, false));
        Assert.Equal("0x0040", Table(10));
        Assert.Equal(SHA256.Create().ComputeHash(File.ReadAllBytes(Sample)), Hash(2));
    }

    [Fact]
    public void Save_DisplayName_False_DropsDisplayNames()
    {
        StandIn.Open(StandIn.T2);
        // Decrypting writes the file anew, so the flag applies there: display names are dropped
        // while other text such as Touch Threshold stays.
        DotNetDll.set_Save_DisplayName(false);
        string written = File.ReadAllText(Crypt(false, Crypt(true, Copy())));
        Assert.DoesNotContain("DisplayName", written);
        Assert.Contains("Touch Threshold", written);
    }
}
