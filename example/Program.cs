/*
 * A command-line check that runs the `iGeoCode` calls in two phases. First it calls `Open` on the
 * data path, looks up each code with both `DataLookUp` variants, and calls `Close`. Then it opens
 * a handle on the engine folder. It prints the version and date, runs the inquiry and midpoint
 * calls with their records for each code, and scrolls from the first code. Finally it closes the
 * handle.
 */
using System;
using System.Text.RegularExpressions;

class Program
{
    /// <summary>
    /// Fetches records 1 through `count` into one reused buffer, so a count of zero or below prints
    /// nothing.
    /// </summary>
    static void printRecords(iGeoCode geoCode, int handle, int count)
    {
        String text = "";
        for (int recnum = 1; recnum <= count; recnum++)
        {
            geoCode.AZAGC_RECORD(handle, recnum, ref text);
            Console.WriteLine("  AZAGC_RECORD({0}): {1}", recnum, text);
        }
    }

    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: example <data path> <engine folder> <codes...>");
            return 1;
        }

        iGeoCode geoCode = new iGeoCode();
        Console.WriteLine("Open({0}): {1}", args[0], geoCode.Open(args[0]));

        // The codes start at `args[2]` because the first two arguments are paths.
        for (int i = 2; i < args.Length; i++)
        {
            String record = "";
            Boolean found = geoCode.DataLookUp(args[i], ref record);
            Console.WriteLine("DataLookUp({0}): {1} [{2}]", args[i], found, record);
            Console.WriteLine("DataLookUp_AX({0}): [{1}]", args[i], geoCode.DataLookUp_AX(args[i]));
        }

        geoCode.Close();

        int handle = geoCode.AZAGC_OPEN(args[1]);
        Console.WriteLine("AZAGC_OPEN({0}): {1}", args[1], handle);
        // A negative handle counts as failure, so no later AZAGC call runs.
        if (handle < 0)
        {
            return 1;
        }

        String text = "";
        geoCode.AZAGC_VERSION(handle, ref text);
        Console.WriteLine("AZAGC_VERSION: {0}", text);
        geoCode.AZAGC_DATE(handle, ref text);
        Console.WriteLine("AZAGC_DATE: {0}", text);

        for (int i = 2; i < args.Length; i++)
        {
            // Only codes of exactly five or nine digits reach inquiry and midpoint. For example,
            // "12345" passes, while "1234" is skipped here even though it was looked up earlier.
            if (!Regex.IsMatch(args[i], @"^(\d{5}|\d{9})$"))
            {
                continue;
            }

            int count = geoCode.AZAGC_INQUIRY(handle, args[i]);
            Console.WriteLine("AZAGC_INQUIRY({0}): {1}", args[i], count);
            printRecords(geoCode, handle, count);

            count = geoCode.AZAGC_MIDPOINT(handle, args[i]);
            Console.WriteLine("AZAGC_MIDPOINT({0}): {1}", args[i], count);
            printRecords(geoCode, handle, count);
        }

        if (args.Length > 2)
        {
            // Scrolling always starts from the first code, whether or not it matched the pattern.
            int result = geoCode.AZAGC_SCROLL_FIRST(handle, args[2], ref text);
            Console.WriteLine("AZAGC_SCROLL_FIRST({0}): {1} {2}", args[2], result, text);
            // Stops after three further steps or at the first nonzero result.
            for (int i = 0; i < 3 && result == 0; i++)
            {
                result = geoCode.AZAGC_SCROLL_NEXT(handle, ref text);
                Console.WriteLine("AZAGC_SCROLL_NEXT: {0} {1}", result, result == 0 ? text : "");
            }
        }

        Console.WriteLine("AZAGC_CLOSE: {0}", geoCode.AZAGC_CLOSE(handle));
        return 0;
    }
}
