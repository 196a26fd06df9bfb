/*
 * Runs firmware files through the flash routines of DotNetDll. Each test keeps a fixed order:
 * MOD_EnableFlash, then OpenFlashFile, SetupFileSection, EraseFlash and WriteFlash. Sections
 * compares per-section checksums from device and file to show which sections the device now holds.
 * The set_16not32 and set_isLegacy switches change how the next OpenFlashFile reads a file's
 * words.
 */
using System;
using System.IO;
using BriteFen;
using Xunit;

/// <summary>
/// Firmware flashing through DotNetDll on T and S stand-ins, with tests/data/sample.fw: a program
/// section (type 2) at 0, a Section_PE_Array at 0x100 and a pfv_config at 0xC00.
/// </summary>
public class FlashTests
{
    /// <summary>
    /// A settings string with firmware, serial, hardware and board values. It is used where the
    /// section rules differ from StandIn.T2 and StandIn.S2.
    /// </summary>
    private const string T1 = "firmware=0x13101234\nserial=1234\nhardware=0x0A01\nboard=3\n";
    private static readonly string Sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "sample.fw");

    private static unsafe int OpenFile(string path)
    {
        // Both the file path and the base directory are passed as ANSI text through StandIn.Ansi.
        return DotNetDll.OpenFlashFile(StandIn.Ansi(path), StandIn.Ansi(AppDomain.CurrentDomain.BaseDirectory));
    }

    /// <summary>
    /// Per section of the open file: its type, then '=' where the device holds the file's bytes
    /// (equal checksums), else 'x'.
    /// </summary>
    private static unsafe string Sections()
    {
        // Three slots per array, one for each section. GetSectionChecksum fills the three arrays
        // in step.
        uint* device = stackalloc uint[3];
        uint* file = stackalloc uint[3];
        uint* type = stackalloc uint[3];
        Assert.True(DotNetDll.GetSectionChecksum(device, file, type));
        string text = "";
        for (int i = 0; i < 3; i++)
        {
            // For example, type 2 with equal sums followed by type 1 with differing sums gives
            // "2=1x" so far.
            text += type[i] + (device[i] == file[i] ? "=" : "x");
        }
        return text;
    }

    /// <summary>
    /// Flash mode on, the sample opened, set up, erased and written.
    /// </summary>
    private static void WriteSample(string settings)
    {
        Assert.Equal(0, StandIn.Open(settings));
        Assert.Equal(0, DotNetDll.MOD_EnableFlash());
        Assert.Equal(0, OpenFile(Sample));
        DotNetDll.SetupFileSection();
        Assert.Equal(0, DotNetDll.EraseFlash());
        Assert.Equal(0, DotNetDll.WriteFlash());
    }

    [Theory]
    [InlineData(StandIn.T2)]
    [InlineData(StandIn.S2)]
    public void OpenFlashFileGivesSizeAndChecksum(string settings)
    {
        Assert.Equal(0, StandIn.Open(settings));
        Assert.Equal(0, OpenFile(Sample));
        // 0xC08 is 3080 bytes, ending 8 bytes past the pfv_config at 0xC00.
        Assert.Equal(0xC08u, DotNetDll.GetFirmwareSize());
        Assert.Equal(0xBE32Bu, DotNetDll.GetExpectedChecksum());
    }

    [Fact]
    public void MissingFlashFileIsRefused()
    {
        Assert.Equal(0, StandIn.Open(StandIn.T2));
        Assert.NotEqual(0, OpenFile(Path.Combine(Path.GetTempPath(), "no_such_firmware.fw")));
    }

    [Theory]
    [InlineData(StandIn.T2)]
    [InlineData(StandIn.S2)]
    public void LegacyAnd16BitFilesAreRead(string settings)
    {
        string path = Path.Combine(Path.GetTempPath(), "flash_variant.fw");
        Assert.Equal(0, StandIn.Open(settings));
        // One section at address 0 with two words, 1122 and 3344.
        File.WriteAllText(path, "checksum 0x10\nsection 0 0x0\n1122 3344\n");
        // In 16-bit mode each word counts 2 bytes, so two words give 4 bytes. In 32-bit mode each
        // counts 4 bytes, giving 8.
        DotNetDll.set_16not32(true);
        Assert.Equal(0, OpenFile(path));
        Assert.Equal(4u, DotNetDll.GetFirmwareSize());
        DotNetDll.set_16not32(false);
        Assert.Equal(0, OpenFile(path));
        Assert.Equal(8u, DotNetDll.GetFirmwareSize());
        // Without a section line the file is refused until legacy mode is set. Legacy mode reads
        // the three words as 12 bytes and takes 0x10 from the checksum line.
        File.WriteAllText(path, "checksum 0x10\n11223344 55667788 99AABBCC\n");
        Assert.NotEqual(0, OpenFile(path));
        DotNetDll.set_isLegacy(true);
        Assert.Equal(0, OpenFile(path));
        Assert.Equal(12u, DotNetDll.GetFirmwareSize());
        Assert.Equal(0x10u, DotNetDll.GetExpectedChecksum());
    }

    /// <summary>
    /// All sections written, then a file without a Section_PE_Array set up and erased: only the
    /// sections SetupFileSection checked are erased.
    /// </summary>
    [Theory]
    [InlineData(StandIn.T2, "2=2=0x")]
    [InlineData(StandIn.S2, "2=2=0x")]
    [InlineData(T1, "2x2x0x")]
    public void SetupFileSectionChecksByItsRules(string settings, string expected)
    {
        string path = Path.Combine(Path.GetTempPath(), "flash_no_pe.fw");
        // Renaming section 1 to section 2 leaves the file without a Section_PE_Array, so the types
        // read back as 2, 2, 0.
        File.WriteAllText(path, File.ReadAllText(Sample).Replace("section 1 ", "section 2 "));
        WriteSample(settings);
        Assert.Equal(0, OpenFile(path));
        DotNetDll.SetupFileSection();
        Assert.Equal(0, DotNetDll.EraseFlash());
        // On StandIn.T2 and StandIn.S2 the two program sections still match and only pfv_config is
        // erased. With T1 every section is erased.
        Assert.Equal(expected, Sections());
    }

    /// <summary>
    /// On S, MOD_EnableFlash and MOD_DisableFlash go through UnlockFlash and LockFlash.
    /// </summary>
    [Theory]
    [InlineData(StandIn.T2)]
    [InlineData(StandIn.S2)]
    public unsafe void FlashIsErasedWrittenAndChecked(string settings)
    {
        uint sum = 0;
        Assert.Equal(0, StandIn.Open(settings));
        Assert.Equal(0, DotNetDll.MOD_EnableFlash());
        Assert.Equal(0, OpenFile(Sample));
        DotNetDll.SetupFileSection();
        Assert.Equal(0, DotNetDll.EraseFlash());
        // Right after the erase, no section matches.
        Assert.Equal("2x1x0x", Sections());
        Assert.Equal(0, DotNetDll.WriteFlash());
        // The device checksum over the whole firmware size must equal the checksum the file
        // expects.
        Assert.Equal(0, DotNetDll.ChecksumFlashRequest(DotNetDll.GetFirmwareSize(), &sum));
        Assert.Equal(DotNetDll.GetExpectedChecksum(), sum);
        Assert.Equal("2=1=0=", Sections());
        Assert.Equal(0, DotNetDll.MOD_DisableFlash());
        // With flash mode off, the erase is refused.
        Assert.NotEqual(0, DotNetDll.EraseFlash());
    }

    [Theory]
    [InlineData(StandIn.T2)]
    [InlineData(StandIn.S2)]
    public void PFlashOperationsEraseAndComplete(string settings)
    {
        WriteSample(settings);
        // Operation 0 leaves only the pfv_config section matching. After WriteFlash, operation 1
        // leaves no section matching, and after operation 2 EraseFlash is refused.
        Assert.Equal(0, DotNetDll.PFlashOperation(0));
        Assert.Equal("2x1x0=", Sections());
        Assert.Equal(0, DotNetDll.WriteFlash());
        Assert.Equal(0, DotNetDll.PFlashOperation(1));
        Assert.Equal("2x1x0x", Sections());
        Assert.Equal(0, DotNetDll.PFlashOperation(2));
        Assert.NotEqual(0, DotNetDll.EraseFlash());
    }
}
