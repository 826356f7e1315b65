/**	\class to wrap GeoCode API functions
**/

using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

/// <summary>
/// Holds the P/Invoke declarations and marshalled struct layouts for ACCUGC.DLL. The native
/// functions read and write these structs directly, so the field order and every SizeConst define
/// the byte layout; changing one shifts every later field. AutoDual exposes a dual COM class
/// interface for the class.
/// </summary>
[ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
public class iGeoCd
{

    // agc_data struct
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi), Serializable]
    public struct TagStartingPosAgc
    {
        /// <summary>
        /// ByValTStr with SizeConst 11 stores the string inline as an 11-byte ANSI buffer, so at
        /// most 10 characters are kept and the last byte holds the terminator; longer input is
        /// truncated.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]
        public string start_pos;
    };

    // Start AZAGC_INQUIRY section

    // agc_data struct
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi), Serializable]
    public struct TagInquiryAgc
    {
        /// <summary>
        /// Same inline 11-byte buffer as start_pos; AZAGC_INQUIRY and AZAGC_MIDPOINT write the
        /// caller's zipcode here before each native call.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]
        public string zip_code;
        public int match_level;
        /// <summary>
        /// Filled in by the native call and returned by AZAGC_INQUIRY and AZAGC_MIDPOINT; the
        /// native return value itself is ignored there.
        /// </summary>
        public int record_count;
        /// <summary>
        /// Embedded inline, not a pointer, so its whole layout is part of this struct; AZAGC_RECORD
        /// and both scroll wrappers pass this field by ref as their output buffer.
        /// </summary>
        public TagDataAgc record;
    };

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi), Serializable]
    public struct TagDataAgc
    {

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]
        public string zip_code1;
        /// <summary>
        /// The four Int64 coordinates are the values printed with D10 in the CSV output of the
        /// record and scroll wrappers.
        /// </summary>
        public Int64 latitude_from;
        public Int64 longitude_from;
        public Int64 latitude_to;
        public Int64 longitude_to;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)]
        public string state_abbrev;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string county_name;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)]
        public string state_fips;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public string county_fips;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]
        public string tlid;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)]
        public string carrier_route;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)]
        public string pmsa_code;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)]
        public string cmsa_code;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 7)]
        public string tract_number;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)]
        public string block_number;
        /// <summary>
        /// With CharSet.Ansi a char field is marshalled as a single byte.
        /// </summary>
        public char side_flag;
        /// <summary>
        /// Both nested structs are laid out inline after side_flag; neither they nor state_fips and
        /// county_fips appear in the CSV output built by iGeoCode.
        /// </summary>
        public TagDecimalLocationAgc dec_latlong;
        public TagDegreesLocationAgc deg_latlong;
    };

    // AZ DecimalLocation Struct
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct TagDecimalLocationAgc
    {
        public double latitude_from;		// Latitude of from address
        public double longitude_from;		// Longitude of from address
        public double latitude_to;		// Latitude of to address
        public double longitude_to;		// Longitude of to address
    };

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct TagDegreesAgc
    {
        public int degrees;
        public int minutes;
        public int seconds;
    };

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct TagDegreesLocationAgc
    {
        public TagDegreesAgc latitude_from;		// Latitude of from address
        public TagDegreesAgc longitude_from;		// Longitude of from address
        public TagDegreesAgc latitude_to;		// Latitude of to address
        public TagDegreesAgc longitude_to;		// Longitude of to address

    };

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct TagOpenAgc
    {
        /// <summary>
        /// 256-byte inline buffer, so a data path longer than 255 characters is truncated.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public String datapath;
        /// <summary>
        /// Passed by ref with datapath, so native code can write a message back into this buffer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public String errormsg;
    };

    /// <summary>
    /// Declared Cdecl; AZAGC_OPEN returns its int result unchanged.
    /// </summary>
    [DllImportAttribute("ACCUGC.DLL", EntryPoint = "agc_open", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
    public static extern int agc_open(ref iGeoCd.TagOpenAgc pszdatapath);

    [DllImportAttribute("ACCUGC.DLL", EntryPoint = "agc_close", CharSet = CharSet.Auto)]
    public static extern Int32 agc_close(Int32 hAccuhnd);

    /// <summary>
    /// The native side gets only the buffer and no length, so the capacity chosen by the caller (7
    /// in AZAGC_DATE) is the whole space it has.
    /// </summary>
    [DllImportAttribute("ACCUGC.DLL", EntryPoint = "agc_date", CharSet = CharSet.Auto)]
    public static extern void agc_date(Int32 hAccuhnd, [MarshalAs(UnmanagedType.LPStr)]
StringBuilder pszdate);

    /// <summary>
    /// Unlike the other entry points this one takes no handle, only the buffer and its length.
    /// </summary>
    [DllImportAttribute("ACCUGC.DLL", EntryPoint = "agc_version", CharSet = CharSet.Auto)]
    public static extern void agc_version([MarshalAs(UnmanagedType.LPStr)]
StringBuilder version, int len);

    /// <summary>
    /// The struct is passed by ref, so zip_code goes in and match_level, record_count and record
    /// come back in the same instance.
    /// </summary>
    [DllImportAttribute("ACCUGC.DLL", EntryPoint = "agc_inquiry", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
    public static extern int agc_inquiry(Int32 hAccuhnd, ref TagInquiryAgc pInquiry);

    [DllImportAttribute("ACCUGC.DLL", EntryPoint = "agc_midpoint", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
    public static extern int agc_midpoint(Int32 hAccuhnd, ref TagInquiryAgc pInquiry);

    /// <summary>
    /// Fills the given record buffer for record number recnum and returns an Int32 that
    /// AZAGC_RECORD passes back.
    /// </summary>
    [DllImportAttribute("ACCUGC.DLL", EntryPoint = "agc_record", CharSet = CharSet.Auto)]
    public static extern Int32 agc_record(Int32 hAccuhnd, ref TagDataAgc pDataAgc, Int32 recnum);

    /// <summary>
    /// start_pos is sent as an ANSI string; the record found is written into pDataAgc.
    /// </summary>
    [DllImportAttribute("ACCUGC.DLL", EntryPoint = "agc_scroll_first", CharSet = CharSet.Auto)]
    public static extern Int32 agc_scroll_first(Int32 hAccuhnd, ref TagDataAgc pDataAgc, [MarshalAs(UnmanagedType.LPStr)]
StringBuilder start_pos);

    [DllImportAttribute("ACCUGC.DLL", EntryPoint = "agc_scroll_next", CharSet = CharSet.Auto)]
    public static extern Int32 agc_scroll_next(Int32 hAccuhnd, ref TagDataAgc pDataAgc);
}

/// <summary>
/// Offers two lookup paths: thin wrappers around ACCUGC.DLL that share one inquiry struct, and a
/// file-based ZIP+4 lookup over a .dat/.idx pair, with Canadian postal codes handed to
/// iCanadaGeoCode. Open must run before either DataLookUp method, since it creates the Canadian
/// helper, opens the data file and loads the index.
/// </summary>
public class iGeoCode
{
    /// <summary>
    /// Created in Open; both lookup methods dereference it, so calling them before Open ends in an
    /// exception that they catch.
    /// </summary>
    private iCanadaGeoCode icanadaGeoCode;

    /// <summary>
    /// Static, so every instance shares the same streams; only slot 0 (the open .dat file) and slot
    /// 1 (the .idx file, closed after reading) are used here.
    /// </summary>
    public static FileStream[] iAZGeoFs = new FileStream[13];
    public static BinaryReader[] iAZGeoFr = new BinaryReader[13];
    /// <summary>
    /// The whole .idx file; each ZIP code n has a 4-byte offset entry at (n - 1) * 4.
    /// </summary>
    public byte[] zpindex = new byte[1];
    /// <summary>
    /// Records for the currently loaded ZIP code, 31 bytes each, HowManyKeys of them.
    /// </summary>
    public byte[] inRec = new byte[1];
    public byte[] Plus4 = new byte[1];
    /// <summary>
    /// Shared by every AZAGC_ wrapper; record is the single output buffer, so each record or scroll
    /// call overwrites the previous result.
    /// </summary>
    private iGeoCd.TagInquiryAgc pInquiry;
    private iGeoCd.TagOpenAgc azpath;
    /// <summary>
    /// Size in bytes of each HighPlus4 entry, 3 or 4, set from the data block header in
    /// LoadRecords.
    /// </summary>
    public short largeData;
    /// <summary>
    /// 3-byte entries: one byte with the first two digits of the +4 code, then a 2-byte count of
    /// HighPlus4 entries belonging to it.
    /// </summary>
    public byte[] LowPlus4 = new byte[1];
    /// <summary>
    /// largeData-byte entries: one byte with the last two +4 digits, then a 1-based record number
    /// in the remaining 2 or 3 bytes.
    /// </summary>
    public byte[] HighPlus4 = new byte[1];
    /// <summary>
    /// ZIP code whose block is loaded; 0 means none, which forces the next lookup to reload.
    /// </summary>
    public int zpcode;
    public int HowManyKeys;
    public int HowManyPlus4;
    public short HowManyLowPlus4;
    public short HowManyHighPlus4;
    private Regex allNumbers_regex = new Regex(@"^\d+$"); // matches all numbers
    private Regex alphabet_regex = new Regex(@"^[A-Za-z]{1}");

    public int AZAGC_CLOSE(Int32 hAccuhnd)
    {
        return iGeoCd.agc_close(hAccuhnd);
    }

    /// <summary>
    /// errormsg starts as 255 NUL characters so the native buffer begins empty and terminated.
    /// </summary>
    public int AZAGC_OPEN(String pszPath)
    {

        azpath.datapath = pszPath;
        byte[] tempStrBytes = new byte[256];
        tempStrBytes[255] = 0;
        azpath.errormsg = System.Text.Encoding.ASCII.GetString(tempStrBytes, 0, 255);

        // azpath is a field, so whatever the native call writes back into errormsg stays readable
        // on this instance.
        return iGeoCd.agc_open(ref azpath);
    }

    /// <summary>
    /// Overwrites only zip_code, so match_level and the record from any earlier call stay in
    /// pInquiry until the native call replaces them.
    /// </summary>
    public int AZAGC_INQUIRY(Int32 hAccuhnd, String zipcode)
    {

        pInquiry.zip_code = zipcode;
        iGeoCd.agc_inquiry(hAccuhnd, ref pInquiry);

        return pInquiry.record_count;
    }

    public int AZAGC_MIDPOINT(Int32 hAccuhnd, String zipcode)
    {

        pInquiry.zip_code = zipcode;
        iGeoCd.agc_midpoint(hAccuhnd, ref pInquiry);

        return pInquiry.record_count;
    }

    /// <summary>
    /// outData is built from pInquiry.record whatever result is, so a failed call reports whatever
    /// the buffer last held.
    /// </summary>
    public int AZAGC_RECORD(Int32 hAccuhnd, Int32 recnum, ref String outData)
    {
        int result = iGeoCd.agc_record(hAccuhnd, ref pInquiry.record, recnum);

        // D10 pads to ten digits and -10 left-aligns in ten columns: 4512345 prints as 0004512345,
        // while -4512345 prints as -0004512345, eleven characters. Latitudes are printed before
        // longitudes, which is not the struct order.
        outData = string.Format("{0},{1,-10:D10},{2,-10:D10},{3,-10:D10},{4,-10:D10},{5},{6},{7},{8},{9},{10},{11},{12},{13}"
        , pInquiry.record.zip_code1
        , pInquiry.record.latitude_from
        , pInquiry.record.latitude_to
        , pInquiry.record.longitude_from
        , pInquiry.record.longitude_to
        , pInquiry.record.state_abbrev
        , pInquiry.record.county_name
        , pInquiry.record.tlid
        , pInquiry.record.carrier_route
        , pInquiry.record.pmsa_code
        , pInquiry.record.cmsa_code
        , pInquiry.record.tract_number
        , pInquiry.record.block_number
        , pInquiry.record.side_flag
        );

        return result;
    }

    public void AZAGC_DATE(Int32 hAccuhnd, ref String outData)
    {
        // Capacity 7 is the only room agc_date gets, because no length is passed.
        StringBuilder date = new StringBuilder(7);
        iGeoCd.agc_date(hAccuhnd, date);

        outData = date.ToString();
    }

    public void AZAGC_VERSION(Int32 hAccuhnd, ref String s_version)
    {
        // hAccuhnd is not used; the version call takes only the buffer and its length 50.
        StringBuilder version = new StringBuilder(50);
        iGeoCd.agc_version(version, 50);

        s_version = version.ToString();
    }

    public int AZAGC_SCROLL_FIRST(Int32 hAccuhnd, String inData, ref String outData)
    {
        // The start position is sent as the text of inData; capacity 11 matches the 11-byte
        // start_pos buffer used elsewhere.
        StringBuilder start_pos = new StringBuilder(11);
        start_pos.Append(inData);
        int result = iGeoCd.agc_scroll_first(hAccuhnd, ref pInquiry.record, start_pos);


        outData = string.Format("{0},{1,-10:D10},{2,-10:D10},{3,-10:D10},{4,-10:D10},{5},{6},{7},{8},{9},{10},{11},{12},{13}"
        , pInquiry.record.zip_code1
        , pInquiry.record.latitude_from
        , pInquiry.record.latitude_to
        , pInquiry.record.longitude_from
        , pInquiry.record.longitude_to
        , pInquiry.record.state_abbrev
        , pInquiry.record.county_name
        , pInquiry.record.tlid
        , pInquiry.record.carrier_route
        , pInquiry.record.pmsa_code
        , pInquiry.record.cmsa_code
        , pInquiry.record.tract_number
        , pInquiry.record.block_number
        , pInquiry.record.side_flag
        );

        return result;

    }

    public int AZAGC_SCROLL_NEXT(Int32 hAccuhnd, ref String outData)
    {
        // Writes into the same pInquiry.record as the other record calls, so the previous scroll
        // result is replaced.
        int result = iGeoCd.agc_scroll_next(hAccuhnd, ref pInquiry.record);

        outData = string.Format("{0},{1,-10:D10},{2,-10:D10},{3,-10:D10},{4,-10:D10},{5},{6},{7},{8},{9},{10},{11},{12},{13}"
        , pInquiry.record.zip_code1
        , pInquiry.record.latitude_from
        , pInquiry.record.latitude_to
        , pInquiry.record.longitude_from
        , pInquiry.record.longitude_to
        , pInquiry.record.state_abbrev
        , pInquiry.record.county_name
        , pInquiry.record.tlid
        , pInquiry.record.carrier_route
        , pInquiry.record.pmsa_code
        , pInquiry.record.cmsa_code
        , pInquiry.record.tract_number
        , pInquiry.record.block_number
        , pInquiry.record.side_flag
        );

        return result;
    }

    /// <summary>
    /// Derives the Canadian data folder from the directory of filePath, so for C:\geo\zip4 it is
    /// C:\geo\Canada. It then keeps filePath.dat open in slot 0 and reads filePath.idx fully into
    /// zpindex. It returns false if either file is missing.
    /// </summary>
    public Boolean Open(String filePath)
    {
        int lenPath = filePath.Length;

        // new geocode library stuff


        var dataFile = new FileInfo(filePath);
        string basePath = dataFile.Directory.FullName;
        basePath = basePath + Path.DirectorySeparatorChar + "Canada";

        icanadaGeoCode = new iCanadaGeoCode(basePath);
        icanadaGeoCode.isActive();

        string filePathDat = filePath + ".dat";


        if (!File.Exists(filePathDat))
        {
            return false;
        }

        iAZGeoFs[0] = new FileStream(filePathDat, FileMode.Open, FileAccess.Read, FileShare.Read);
        iAZGeoFr[0] = new BinaryReader(iAZGeoFs[0]);

        string filePathIdx = filePath + ".idx";

        if (!File.Exists(filePathIdx))
        {
            return false;
        }

        iAZGeoFs[1] = new FileStream(filePathIdx, FileMode.Open, FileAccess.Read, FileShare.Read);
        iAZGeoFr[1] = new BinaryReader(iAZGeoFs[1]);

        // The index is held in memory; only the .dat stream stays open for LoadRecords to seek in.
        zpindex = iAZGeoFr[1].ReadBytes((int)iAZGeoFs[1].Length);
        iAZGeoFr[1].Close();
        iAZGeoFs[1].Close();

        return true;

    }


    /// <summary>
    /// Closes only slot 0, the .dat reader and stream opened by Open.
    /// </summary>
    public void Close()
    {
        iAZGeoFr[0].Close();
        iAZGeoFs[0].Close();
    }

    /// <summary>
    /// Returns true on a hit and gives the text through outputData. Canadian codes of 6 or 7
    /// characters go to iCanadaGeoCode. Otherwise the first 9 characters are read as ZIP+4: for
    /// 123456789 the ZIP is 12345, lp4 is 67 and hp4 is 89. Null input fails at the Length check
    /// with an exception that the catch turns into false.
    /// </summary>
    public Boolean DataLookUp(String inData, ref String outputData)
    {
        byte[] outRec = new byte[32];

        try
        {
            if (inData != null)
            {
                inData = inData.Trim(); // old code did not trim the input
            }

            if (this.icanadaGeoCode.isActive() && inData != null)
            {
                if (inData.Length == 6 || inData.Length == 7)
                {
                    if (this.isCanadaFormat(inData))
                    {
                        // Replace removes every space, so K1A 0B1 becomes K1A0B1 before the
                        // lookup.
                        if (inData.Length == 7) // for canadian files, the middle space must be missing for now
                        {
                            inData = inData.Replace(" ", "");  // remove the 7th char if found
                        }

                        outputData = this.icanadaGeoCode.canadaGeoCodeLookupAX(inData);
                        return true;
                    }
                }
            }


            // 32 is the ASCII space, so every failure path that sets outputData gives 32 spaces.
            for (UInt16 i = 0; i < 32; i++)
            {
                outRec[i] = 32;
            }

            // This return leaves outputData as the caller passed it.
            if (inData.Length < 9)
            {
                return false;
            }

            // int.Parse throws on non-digit characters; the catch below turns that into false.
            int newZip = int.Parse(inData.Substring(0, 5));
            if (newZip == 0)
            {
                return false;
            }

            // The block for one ZIP code stays cached, so repeated lookups in the same ZIP skip
            // the file read.
            if (newZip != this.zpcode)
            {
                this.zpcode = newZip;
                if (!this.LoadRecords())
                {
                    // Reset so the next call retries the load instead of using arrays from a
                    // different ZIP code.
                    this.zpcode = 0;
                    outputData = System.Text.Encoding.ASCII.GetString(outRec, 0, 32);
                    return false;
                }
            }


            byte[] lp4 = new byte[1];
            byte[] hp4 = new byte[1];
            UInt16 oldZLoc = 0;
            // Used only as a 4-byte scratch buffer for the record number; it is cleared before
            // each use.
            byte[] byteSpace = BitConverter.GetBytes(int.Parse(inData.Substring(5, 4)));
            lp4[0] = Convert.ToByte(Int16.Parse(inData.Substring(5, 2)));
            hp4[0] = Convert.ToByte(Int16.Parse(inData.Substring(7, 2)));

            UInt16 ZLoc = 0;

            // Walks the LowPlus4 entries, which must be in ascending order, adding up their counts
            // to find where the matching group starts in HighPlus4. For entries (05,3),(12,2) and
            // lp4 12, the first pass gives 3 and the second a range of 3 to 5. For lp4 10 the walk
            // stops at 12 and fails.
            for (UInt16 i = 0; i < LowPlus4.Length / 3; i++)
            {
                if (lp4[0] == this.LowPlus4[i * 3])
                {
                    oldZLoc = ZLoc;
                    ZLoc = (UInt16)(BitConverter.ToUInt16(this.LowPlus4, i * 3 + 1) + oldZLoc);
                    break;
                }

                oldZLoc = ZLoc = (UInt16)(ZLoc + BitConverter.ToUInt16(this.LowPlus4, i * 3 + 1));

                // Sorted order means a larger value here proves lp4 is absent.
                if (this.LowPlus4[i * 3] > lp4[0])
                {
                    return false;
                }
            }

            // Scans HighPlus4 entries from oldZLoc up to, but not including, ZLoc. If no LowPlus4
            // entry matched, the two are equal and nothing is scanned.
            for (; oldZLoc < ZLoc; oldZLoc++)
            {
                if (hp4[0] == this.HighPlus4[oldZLoc * largeData])
                {
                    Array.Clear(byteSpace, 0, byteSpace.Length);
                    // Copies the 2 or 3 record-number bytes into the cleared buffer, read
                    // little-endian on little-endian machines. With largeData 3, bytes 2C 01 give
                    // 300, rec_num 299 and a record offset of 299 * 31 = 9269.
                    Array.Copy(this.HighPlus4, oldZLoc * largeData + 1, byteSpace, 0, largeData - 1);
                    int rec_num = BitConverter.ToInt32(byteSpace, 0) - 1;
                    // Output layout: the record's first 7 bytes, a space at position 7, then its
                    // remaining 24 bytes, 32 characters in all.
                    Array.Copy(this.inRec, rec_num * 31, outRec, 0, 7);
                    outRec[7] = 32;
                    Array.Copy(this.inRec, rec_num * 31 + 7, outRec, 8, 24);

                    // NUL bytes from the file become spaces so the result is plain ASCII text.
                    for (UInt16 i = 0; i < 32; i++)
                    {
                        if (outRec[i] == 0)
                        {
                            outRec[i] = 32;
                        }
                    }

                    outputData = System.Text.Encoding.ASCII.GetString(outRec, 0, 32);
                    return true;
                }

                // High values also ascend within a group, so passing hp4 ends the search.
                if (this.HighPlus4[oldZLoc * largeData] > hp4[0])
                {
                    outputData = System.Text.Encoding.ASCII.GetString(outRec, 0, 32);
                    return false;
                }
            }

            outputData = System.Text.Encoding.ASCII.GetString(outRec, 0, 32);
            return false;
        }
        catch (Exception e)
        {
            // The message is discarded; any parse, index or range exception ends as false with
            // outputData unchanged.
            e.Message.ToString();
            return false;
        }
    }

    /// <summary>
    /// Runs the same lookup as DataLookUp but returns the text itself, with 32 spaces for every
    /// failure, including exceptions. Here isActive is checked only for 6- or 7-character input.
    /// </summary>
    public string DataLookUp_AX(String inData)
    {

        byte[] outRec = new byte[32];

        try
        {
            if (inData != null)
            {
                inData = inData.Trim(); // old code did not trim the input
            }

            if (inData != null)
            {
                if (inData.Length == 6 || inData.Length == 7)
                {
                    if (this.icanadaGeoCode.isActive() && this.isCanadaFormat(inData))
                    {
                        if (inData.Length == 7) // for canadian files, the middle space must be missing for now
                        {
                            inData = inData.Replace(" ", "");  // remove the 7th char if found
                        }

                        return this.icanadaGeoCode.canadaGeoCodeLookupAX(inData);
                    }
                }
            }


            for (UInt16 i = 0; i < 32; i++)
            {
                outRec[i] = 32;
            }

            // Null input throws here and the catch returns the 32 spaces.
            if (inData.Length < 9)
            {
                return System.Text.Encoding.ASCII.GetString(outRec, 0, 32);
            }
            int newZip = int.Parse(inData.Substring(0, 5));
            if (newZip == 0)
            {
                return System.Text.Encoding.ASCII.GetString(outRec, 0, 32);
            }

            if (newZip != this.zpcode)
            {
                this.zpcode = newZip;
                if (!this.LoadRecords())
                {
                    this.zpcode = 0;
                    return System.Text.Encoding.ASCII.GetString(outRec, 0, 32);
                }
            }

            byte[] lp4 = new byte[1];
            byte[] hp4 = new byte[1];
            UInt16 oldZLoc = 0;
            byte[] byteSpace = BitConverter.GetBytes(int.Parse(inData.Substring(5, 4)));
            lp4[0] = Convert.ToByte(Int16.Parse(inData.Substring(5, 2)));
            hp4[0] = Convert.ToByte(Int16.Parse(inData.Substring(7, 2)));

            UInt16 ZLoc = 0;

            // Same cumulative walk over the ascending LowPlus4 groups as in DataLookUp.
            for (UInt16 i = 0; i < LowPlus4.Length / 3; i++)
            {
                if (lp4[0] == this.LowPlus4[i * 3])
                {
                    oldZLoc = ZLoc;
                    ZLoc = (UInt16)(BitConverter.ToUInt16(this.LowPlus4, i * 3 + 1) + oldZLoc);
                    break;
                }

                oldZLoc = ZLoc = (UInt16)(ZLoc + BitConverter.ToUInt16(this.LowPlus4, i * 3 + 1));

                if (this.LowPlus4[i * 3] > lp4[0])
                {
                    return System.Text.Encoding.ASCII.GetString(outRec, 0, 32);
                }
            }

            for (; oldZLoc < ZLoc; oldZLoc++)
            {
                if (hp4[0] == this.HighPlus4[oldZLoc * largeData])
                {
                    Array.Clear(byteSpace, 0, byteSpace.Length);
                    Array.Copy(this.HighPlus4, oldZLoc * largeData + 1, byteSpace, 0, largeData - 1);
                    int rec_num = BitConverter.ToInt32(byteSpace, 0) - 1;
                    Array.Copy(this.inRec, rec_num * 31, outRec, 0, 7);
                    outRec[7] = 32;
                    Array.Copy(this.inRec, rec_num * 31 + 7, outRec, 8, 24);

                    for (UInt16 i = 0; i < 32; i++)
                    {
                        if (outRec[i] == 0)
                        {
                            outRec[i] = 32;
                        }
                    }

                    return System.Text.Encoding.ASCII.GetString(outRec, 0, 32);
                }

                if (this.HighPlus4[oldZLoc * largeData] > hp4[0])
                {
                    return System.Text.Encoding.ASCII.GetString(outRec, 0, 32);
                }
            }

            return System.Text.Encoding.ASCII.GetString(outRec, 0, 32);



        }
        catch (Exception e)
        {
            e.Message.ToString();
            // A fresh space-filled buffer is used because outRec may already hold part of a record
            // when the exception occurs.
            byte[] retErrorRec = new byte[32];
            for (UInt16 i = 0; i < 32; i++)
            {
                retErrorRec[i] = 32;
            }

            return System.Text.Encoding.ASCII.GetString(retErrorRec, 0, 32);
        }
    }

    /// <summary>
    /// Loads the block for zpcode from the .dat file into inRec, LowPlus4 and HighPlus4. An index
    /// value of 0 means no data and returns false. Because 0 is taken, 1 stands for offset 0.
    /// </summary>
    public Boolean LoadRecords()
    {
        byte[] buffer = new byte[4];
        uint pos;

        // A zpcode whose entry lies past the end of zpindex makes Array.Copy throw; the lookup
        // methods catch it.
        Array.Copy(this.zpindex, (this.zpcode - 1) * 4, buffer, 0, 4);
        pos = BitConverter.ToUInt32(buffer, 0);
        switch (pos)
        {
            case 0:
                return false;
            case 1:
                pos = 0;
                break;
            default:
                break;
        }

        this.HowManyKeys = 0;
        this.HowManyPlus4 = 0;
        this.largeData = 0;

        iAZGeoFs[0].Seek(pos, SeekOrigin.Begin);

        // Header word: the low 3 bytes hold the key count and byte 3 a flag; 1 selects 4-byte
        // HighPlus4 entries, anything else 3. For bytes 0A 00 00 01, largeData is 4 and
        // HowManyKeys is 10, so inRec is 310 bytes.
        iAZGeoFr[0].Read(buffer, 0, 4);
        this.largeData = (buffer[3] != 1) ? (short)3 : (short)4;
        // The flag byte is cleared so it does not become part of the count.
        buffer[3] = 0;
        this.HowManyKeys = BitConverter.ToInt32(buffer, 0);

        // Second header word: two Int16 counts, first for LowPlus4 entries and then for HighPlus4
        // entries.
        iAZGeoFr[0].Read(buffer, 0, 4);
        this.HowManyLowPlus4 = BitConverter.ToInt16(buffer, 0);
        this.HowManyHighPlus4 = BitConverter.ToInt16(buffer, 2);

        // inRec has to be byte, char will make it unicode
        this.inRec = iAZGeoFr[0].ReadBytes(this.HowManyKeys * 31);

        // The three blocks are read back to back, so their order must match the file.
        this.LowPlus4 = iAZGeoFr[0].ReadBytes(this.HowManyLowPlus4 * 3);

        this.HighPlus4 = iAZGeoFr[0].ReadBytes(this.HowManyHighPlus4 * this.largeData);

        return true;
    }

    /// <summary>
    /// Returns true only when the text is not all digits and starts with an ASCII letter: K1A0B1
    /// gives true, 123456 gives false, and an empty string gives false.
    /// </summary>
    public Boolean isCanadaFormat(string test_this)
    {
        bool retBool = false;

        if (allNumbers_regex.IsMatch(test_this))
        {
            retBool = false; // IsMatch will return true if it ONLY contains numbers
        }
        else if (alphabet_regex.IsMatch(test_this))
        {
            retBool = true; // IsMatch will return true if it starts with an alphabet char
        }
        return retBool;
    }
}
