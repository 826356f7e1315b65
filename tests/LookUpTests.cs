/*
 * Tests the path-based Open, DataLookUp and DataLookUp_AX calls against the zip4 files in the data
 * folder. Both lookup forms are expected to give the same 32-character record, or 32 spaces on a
 * miss. Keys are 9-digit US ZIP+4 values or Canadian postal codes. copyData builds a temporary
 * folder holding only some of the files, to check how Open and the Canadian lookups behave when
 * files are missing.
 */
using System;
using System.IO;
using Xunit;

public class LookUpTests
{
    static readonly string dataFolder = Path.Combine(AppContext.BaseDirectory, "data");
    static readonly string dataPath = Path.Combine(dataFolder, "zip4");
    /// <summary>
    /// The blank record every miss is expected to produce.
    /// </summary>
    static readonly string spaces = new string(' ', 32);

    static string copyData(params string[] files)
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        // The Canada subfolder must exist first, or copying a file named under it would throw.
        Directory.CreateDirectory(Path.Combine(folder, "Canada"));
        foreach (string file in files)
        {
            File.Copy(Path.Combine(dataFolder, file), Path.Combine(folder, file));
        }
        // Open takes the base path without extension, and it finds zip4.dat and zip4.idx from it.
        return Path.Combine(folder, "zip4");
    }

    static iGeoCode open(string path)
    {
        iGeoCode geoCode = new iGeoCode();
        Assert.True(geoCode.Open(path));
        return geoCode;
    }

    [Fact]
    public void OpenNeedsDatAndIdx()
    {
        open(dataPath).Close();
        // Each single-file copy lacks one of the pair, so Open must fail either way.
        Assert.False(new iGeoCode().Open(copyData("zip4.idx")));
        Assert.False(new iGeoCode().Open(copyData("zip4.dat")));
    }

    [Fact]
    public void UsZip4LookUp()
    {
        iGeoCode geoCode = open(dataPath);
        String record = "";

        Assert.True(geoCode.DataLookUp("005011234", ref record));
        Assert.Equal("4081340 073046903610315860710019", record);
        Assert.Equal(record, geoCode.DataLookUp_AX("005011234"));

        Assert.False(geoCode.DataLookUp("005011235", ref record));
        Assert.Equal(spaces, record);
        Assert.Equal(spaces, geoCode.DataLookUp_AX("005011235"));
        // An 8-digit key is too short to match and fails.
        Assert.False(geoCode.DataLookUp("00501123", ref record));
        geoCode.Close();
    }

    [Fact]
    public void UsZip4BlockRules()
    {
        iGeoCode geoCode = open(dataPath);

        Assert.Equal("4081690 073042203610315870220039", geoCode.DataLookUp_AX("005449999"));
        // This hit ends in a space but is still 32 characters, so it must not be confused with the
        // blank miss.
        Assert.Equal("4081410 07304580361031586071003 ", geoCode.DataLookUp_AX("005440001"));
        Assert.Equal("4081770 073041003610315870220019", geoCode.DataLookUp_AX("005015678"));
        // These keys match no stored record: two are under a known ZIP, one has an unknown ZIP,
        // and one is all zeros.
        Assert.Equal(spaces, geoCode.DataLookUp_AX("005019934"));
        Assert.Equal(spaces, geoCode.DataLookUp_AX("005010034"));
        Assert.Equal(spaces, geoCode.DataLookUp_AX("005021234"));
        Assert.Equal(spaces, geoCode.DataLookUp_AX("000001234"));
        geoCode.Close();
    }

    [Fact]
    public void CanadianLookUp()
    {
        iGeoCode geoCode = open(dataPath);
        String record = "";

        Assert.Equal("4364290 079392803535200005M5V3L9", geoCode.DataLookUp_AX("M5V 3L9"));
        // Case and the inner space are ignored, so this form finds the same code.
        Assert.Equal("4364290 079392803535200005M5V3L9", geoCode.DataLookUp_AX("m5v3l9"));
        Assert.True(geoCode.DataLookUp("M5V 3L9", ref record));
        Assert.Equal("4364290 079392803535200005M5V3L9", record);
        Assert.Equal("4758610 052713901000100001A1A1A1", geoCode.DataLookUp_AX("A1A 1A1"));

        Assert.Equal(spaces, geoCode.DataLookUp_AX("M5V 3L8"));
        Assert.False(geoCode.DataLookUp("M5V 3L8", ref record));
        geoCode.Close();
    }

    [Fact]
    public void CanadaNeedsEveryDataFile()
    {
        // With only one Canadian file present, Open still succeeds, but Canadian lookups come back
        // blank.
        iGeoCode geoCode = open(copyData("zip4.dat", "zip4.idx", Path.Combine("Canada", "M0.json")));
        String record = "";

        Assert.Equal(spaces, geoCode.DataLookUp_AX("M5V 3L9"));
        Assert.False(geoCode.DataLookUp("M5V 3L9", ref record));
        geoCode.Close();
    }
}
