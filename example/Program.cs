using System;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.WriteLine("usage: example <data path> <codes...>");
            return 1;
        }

        iGeoCode geoCode = new iGeoCode();
        Console.WriteLine("Open({0}): {1}", args[0], geoCode.Open(args[0]));

        for (int i = 1; i < args.Length; i++)
        {
            String record = "";
            Boolean found = geoCode.DataLookUp(args[i], ref record);
            Console.WriteLine("DataLookUp({0}): {1} [{2}]", args[i], found, record);
            Console.WriteLine("DataLookUp_AX({0}): [{1}]", args[i], geoCode.DataLookUp_AX(args[i]));
        }

        geoCode.Close();
        return 0;
    }
}
