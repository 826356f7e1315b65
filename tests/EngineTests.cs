/*
 * Exercises the handle-based AZAGC_ calls of iGeoCode against the engine folder copied beside the
 * test binaries. Each test opens its own handle through open, and the tests expect query calls to
 * return a count or a status code. Inquiry and midpoint results are then read back one at a time
 * with AZAGC_RECORD, using a 1-based index. The test closes each handle at its end.
 */
using System;
using System.IO;
using Xunit;

public class EngineTests
{
    static readonly string engineFolder = Path.Combine(AppContext.BaseDirectory, "accugc");
    const string first1234 = "005011234,0040813400,0040815200,-0073046900,-0073044100,NY,SUFFOLK,0059653321,C001,5380,5602,158607,1001,L";
    const string second1234 = "005011234,0040815200,0040817000,-0073044100,-0073041300,NY,SUFFOLK,0059653322,C001,5380,5602,158607,1001,R";
    const string only5678 = "005015678,0040817700,0040819900,-0073041000,-0073038200,NY,SUFFOLK,0059653410,C002,5380,5602,158702,2001,L";

    /// <summary>
    /// Asserts a positive handle, so a failed open stops the test here rather than passing a bad
    /// handle to later calls.
    /// </summary>
    static int open(iGeoCode geoCode)
    {
        int handle = geoCode.AZAGC_OPEN(engineFolder);
        Assert.True(handle > 0);
        return handle;
    }

    [Fact]
    public void EngineOpenClose()
    {
        iGeoCode geoCode = new iGeoCode();
        Assert.Equal(0, geoCode.AZAGC_CLOSE(open(geoCode)));
        // The data folder holds lookup files but no engine files, and opening it is expected to
        // give a negative handle.
        Assert.True(geoCode.AZAGC_OPEN(Path.Combine(AppContext.BaseDirectory, "data")) < 0);
    }

    [Fact]
    public void Inquiry()
    {
        iGeoCode geoCode = new iGeoCode();
        int handle = open(geoCode);
        String record = "";

        // A 5-digit key matches every record under that ZIP, here two for 1234 and one for 5678,
        // in that order.
        Assert.Equal(3, geoCode.AZAGC_INQUIRY(handle, "00501"));
        Assert.Equal(0, geoCode.AZAGC_RECORD(handle, 1, ref record));
        Assert.Equal(first1234, record);
        geoCode.AZAGC_RECORD(handle, 2, ref record);
        Assert.Equal(second1234, record);
        geoCode.AZAGC_RECORD(handle, 3, ref record);
        Assert.Equal(only5678, record);
        // Asking past the count is expected to give a nonzero status rather than an empty record.
        Assert.NotEqual(0, geoCode.AZAGC_RECORD(handle, 4, ref record));

        // The full 9-digit key narrows the same ZIP to its single 5678 record.
        Assert.Equal(1, geoCode.AZAGC_INQUIRY(handle, "005015678"));
        geoCode.AZAGC_RECORD(handle, 1, ref record);
        Assert.Equal(only5678, record);

        Assert.Equal(0, geoCode.AZAGC_INQUIRY(handle, "00502"));
        Assert.NotEqual(0, geoCode.AZAGC_RECORD(handle, 1, ref record));
        geoCode.AZAGC_CLOSE(handle);
    }

    [Fact]
    public void Midpoint()
    {
        iGeoCode geoCode = new iGeoCode();
        int handle = open(geoCode);
        String record = "";

        // Midpoint collapses each range to its middle: latitudes 40815200 and 40817000 give
        // 40816100, and longitudes -73044100 and -73041300 give -73042700.
        Assert.Equal(2, geoCode.AZAGC_MIDPOINT(handle, "005011234"));
        geoCode.AZAGC_RECORD(handle, 2, ref record);
        Assert.Equal("005011234,0040816100,0040816100,-0073042700,-0073042700,NY,SUFFOLK,0059653322,C001,5380,5602,158607,1001,R", record);
        geoCode.AZAGC_CLOSE(handle);
    }

    [Fact]
    public void Scroll()
    {
        iGeoCode geoCode = new iGeoCode();
        int handle = open(geoCode);
        String record = "";

        // 00502 has no records, yet the scroll is expected to land on the next key in order,
        // 00544.
        Assert.Equal(0, geoCode.AZAGC_SCROLL_FIRST(handle, "00502", ref record));
        Assert.Equal("005440001,0040814100,0040816900,-0073045800,-0073042200,NY,SUFFOLK,0059653500,C001,5380,5602,158607,1003,R", record);
        Assert.Equal(0, geoCode.AZAGC_SCROLL_NEXT(handle, ref record));
        Assert.Equal("006011001,0018180500,0018182300,-0066749900,-0066747100,PR,ADJUNTAS,0211820001,C003,,,956300,1011,L", record);
        Assert.NotEqual(0, geoCode.AZAGC_SCROLL_NEXT(handle, ref record));
        // Nothing follows 99999, so even the first scroll is expected to fail.
        Assert.NotEqual(0, geoCode.AZAGC_SCROLL_FIRST(handle, "99999", ref record));
        geoCode.AZAGC_CLOSE(handle);
    }

    [Fact]
    public void DateAndVersion()
    {
        iGeoCode geoCode = new iGeoCode();
        int handle = open(geoCode);
        String text = "";

        geoCode.AZAGC_DATE(handle, ref text);
        Assert.Equal("202611", text);
        geoCode.AZAGC_VERSION(handle, ref text);
        Assert.Equal("AccuGeoCode stand-in 1.0", text);
        geoCode.AZAGC_CLOSE(handle);
    }
}
