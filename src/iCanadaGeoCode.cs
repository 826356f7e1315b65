/*
 * Resolves a Canadian postal code to a stored geographic string by looking it up in
 * gzip-compressed JSON segment files kept in one data directory. The constructor records the
 * directory and checks that a fixed list of segment files exists, and isActive exposes the result.
 * Each lookup normalizes the code and picks a segment by its first one or two characters. On first
 * use it decompresses and parses that segment into a JObject field, which is then reused for every
 * later lookup with the same prefix. Both public lookup methods go through getGeo, which returns
 * an empty string for input it cannot classify and rethrows when a file or key is missing.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Compression;

// takes full postalcode from three first letter (filing system) as input

class iCanadaGeoCode
{
    /// <summary>
    /// Set by the constructor from validateDataFiles, and true only when every name in
    /// datafileNames exists in the data directory. getGeo never reads this flag, so a lookup on an
    /// inactive instance still tries to open segment files; callers use isActive to decide whether
    /// to look up at all.
    /// </summary>
    private bool active = false;
    /// <summary>
    /// Holds the data directory as a FileInfo, though only its FullName is ever used. FullName
    /// gives the absolute path that each segment file name is appended to, both in
    /// validateDataFiles and in getGeoDataSegment.
    /// </summary>
    private FileInfo geocode_data_dir;

    /// <summary>
    /// One cache slot per segment, each null until getGeo first needs it and then holding the
    /// parsed JSON for the lifetime of the object. Field names are the file names with "." replaced
    /// by "_", and getGeoDataSegment reverses that mapping. Adding a segment therefore takes a
    /// field here, a branch in getGeo and a matching compressed file in the directory.
    /// </summary>
    private JObject A0_json,B0_json,C0_json,E0_json,E1_json,E2_json,E3_json,E4_json,E5_json,E6_json,E7_json,E8_json,E9_json,G0_json,G1_json,
        G2_json,G3_json,G4_json,G5_json,G6_json,G7_json,G8_json,G9_json,H0_json,H1_json,H2_json,H3_json,H4_json,H5_json,H6_json,H7_json,H8_json,
        H9_json,J0_json,J1_json,J2_json,J3_json,J4_json,J5_json,J6_json,J7_json,J8_json,J9_json,K0_json,K1_json,K2_json,K3_json,K4_json,K5_json,
        K6_json,K7_json,K8_json,K9_json,L0_json,L1_json,L2_json,L3_json,L4_json,L5_json,L6_json,L7_json,L8_json,L9_json,M0_json,N0_json,N1_json,
        N2_json,N3_json,N4_json,N5_json,N6_json,N7_json,N8_json,N9_json,P0_json,R0_json,S0_json,T0_json,T1_json,T2_json,T3_json,T4_json,T5_json,
        T6_json,T7_json,T8_json,T9_json,V0_json,V1_json,V2_json,V3_json,V4_json,V5_json,V6_json,V7_json,V8_json,V9_json,X0_json, Y0_json;

    // check for presence of needed files
    private string[] datafileNames = new string[] {
        "A0.json",
        "B0.json",
        "C0.json",
        "E1.json",
        "G0.json",
        "H0.json",
        "J0.json",
        "K0.json",
        "L0.json",
        "M0.json",
        "N0.json",
        "P0.json",
        "R0.json",
        "S0.json",
        "T0.json",
        "V0.json",
        "X0.json",
        "Y0.json"
    };

    /// <summary>
    /// Binds the instance to a directory and runs only existence checks, with no file contents
    /// read. A missing file does not throw here; it only leaves the instance inactive.
    /// </summary>
    public iCanadaGeoCode(string data_directory_path) {

        geocode_data_dir = new FileInfo(data_directory_path);
        // The returned value overwrites whatever validateDataFiles wrote to active during its
        // loop, so after construction the flag always equals that return value.
        active = validateDataFiles();
    }

    /// <summary>
    /// Checks each name in datafileNames with File.Exists and stops at the first absent one. The
    /// list holds one file per leading letter plus E1.json. Files for the other two-character
    /// segments, such as K1.json or T5.json, are first touched only when a lookup needs them.
    /// </summary>
    private bool validateDataFiles()
    {
        bool valid = true;
        // Absolute path of the directory. Each name is joined to it with the platform separator;
        // for example, FullName of "data" plus separator plus "A0.json" is what gets tested.
        string dirPath = this.geocode_data_dir.FullName;
    
        try {

            // imax holds the array length once, so the loop visits each of the listed names at
            // most once.
            for (int i = 0, imax = datafileNames.Length; i < imax; i++) {

                // File.Exists returns false rather than throwing for a missing file, an
                // inaccessible path or a directory of that name. In each of those cases the
                // instance is marked invalid, and the catch below is usually not reached.
                if (!File.Exists(dirPath + Path.DirectorySeparatorChar + datafileNames[i])) {
                    valid = false;
                    // Clears the field directly as well as through the return value, so the flag
                    // is false even before the constructor assigns the result.
                    active = false;
                    // Names after the first missing one are not checked, since one miss already
                    // makes the result false.
                    break;
                }
            }

            // True here means every listed file was found; false means at least one was absent.
            return valid;
            
        } catch (Exception ex) {
            // Exceptions raised while building paths or checking files go back to the constructor.
            // Construction then fails instead of yielding an inactive instance.
            throw ex;
        }
    }

    /// <summary>
    /// Normalizes the input, picks the cached or newly loaded segment by prefix, and returns that
    /// segment's value for the normalized code, converted with ToString. Empty input, input that is
    /// not six characters once spaces are removed, and a start that matches no branch all return ""
    /// without touching any file.
    /// </summary>
    private string getGeo(string postalcode) {

        // The default result, returned unchanged by every early exit and by a prefix that matches
        // no branch.
        string geo = "";

        // Trim also strips tabs and other whitespace, so null, "" and "   " all return "" here
        // before any further work.
        if (postalcode == null || postalcode.Trim().Length == 0) { return geo; }
        
        // Only the space character is removed. For example, "k1x 2y3" becomes "k1x2y3" with length
        // 6, while a tab inside the code stays and makes the length check below fail.
        postalcode = postalcode.Replace(" ", "");

        // Segment keys are looked up as exactly six characters, so "K1X2Y" or "K1X2Y3Z" return ""
        // here without loading anything.
        if (postalcode.Length != 6) { return geo; }

        // Uppercasing after the length check turns "k1x2y3" into the key "K1X2Y3", which matches
        // the uppercase prefixes tested below and the form used as the segment key.
        postalcode = postalcode.ToUpper();

        // Branches are tested in order. A, B, C, M, P, R, S, X and Y are matched on the first
        // letter alone, while E, G, H, J, K, L, N, T and V are matched on the first two
        // characters. So "K1X2Y3" reaches the K1 branch and K1.json, while "KAX2Y3", or any code
        // starting with D, matches nothing and returns "".
        try {
            //which JSON file
            if (postalcode.StartsWith("A")) {
                // Every branch follows this pattern: reuse the field if it is already parsed,
                // otherwise load the file named after it ("A0_json" becomes "A0.json"), store it
                // and look up. If the code is not a key in the segment, GetValue returns null and
                // ToString throws a NullReferenceException, which the catch logs and rethrows.
                if (A0_json != null) { geo = A0_json.GetValue(postalcode).ToString(); }
                else { A0_json = getGeoDataSegment("A0_json"); geo = A0_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("B")) {
                if (B0_json != null) { geo = B0_json.GetValue(postalcode).ToString(); }
                else { B0_json = getGeoDataSegment("B0_json"); geo = B0_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("C")) {
                if (C0_json != null) { geo = C0_json.GetValue(postalcode).ToString(); }
                else { C0_json = getGeoDataSegment("C0_json"); geo = C0_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("E0")) { // this extends the standard three letter scheme
                // Codes starting with E are split by their second character into E0 through E9.
                // When that character is a digit, each E code lands in exactly one of these ten
                // branches.
                if (E0_json != null) { geo = E0_json.GetValue(postalcode).ToString(); }
                else { E0_json = getGeoDataSegment("E0_json"); geo = E0_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("E1")) {
                if (E1_json != null) { geo = E1_json.GetValue(postalcode).ToString(); }
                else { E1_json = getGeoDataSegment("E1_json"); geo = E1_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("E2")) {
                if (E2_json != null) { geo = E2_json.GetValue(postalcode).ToString(); }
                else { E2_json = getGeoDataSegment("E2_json"); geo = E2_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("E3")) {
                if (E3_json != null) { geo = E3_json.GetValue(postalcode).ToString(); }
                else { E3_json = getGeoDataSegment("E3_json"); geo = E3_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("E4")) {
                if (E4_json != null) { geo = E4_json.GetValue(postalcode).ToString(); }
                else { E4_json = getGeoDataSegment("E4_json"); geo = E4_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("E5")) {
                if (E5_json != null) { geo = E5_json.GetValue(postalcode).ToString(); }
                else { E5_json = getGeoDataSegment("E5_json"); geo = E5_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("E6")) {
                if (E6_json != null) { geo = E6_json.GetValue(postalcode).ToString(); }
                else { E6_json = getGeoDataSegment("E6_json"); geo = E6_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("E7")) {
                if (E7_json != null) { geo = E7_json.GetValue(postalcode).ToString(); }
                else { E7_json = getGeoDataSegment("E7_json"); geo = E7_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("E8")) {
                if (E8_json != null) { geo = E8_json.GetValue(postalcode).ToString(); }
                else { E8_json = getGeoDataSegment("E8_json"); geo = E8_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("E9")) {
                if (E9_json != null) { geo = E9_json.GetValue(postalcode).ToString(); }
                else { E9_json = getGeoDataSegment("E9_json"); geo = E9_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("G0")) {
                // G follows the same ten-way split by second character; a code such as "G1X2Y3"
                // loads G1.json once and keeps it in G1_json for later G1 lookups.
                if (G0_json != null) { geo = G0_json.GetValue(postalcode).ToString(); }
                else { G0_json = getGeoDataSegment("G0_json"); geo = G0_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("G1")) {
                if (G1_json != null) { geo = G1_json.GetValue(postalcode).ToString(); }
                else { G1_json = getGeoDataSegment("G1_json"); geo = G1_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("G2")) {
                if (G2_json != null) { geo = G2_json.GetValue(postalcode).ToString(); }
                else { G2_json = getGeoDataSegment("G2_json"); geo = G2_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("G3")) {
                if (G3_json != null) { geo = G3_json.GetValue(postalcode).ToString(); }
                else { G3_json = getGeoDataSegment("G3_json"); geo = G3_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("G4")) {
                if (G4_json != null) { geo = G4_json.GetValue(postalcode).ToString(); }
                else { G4_json = getGeoDataSegment("G4_json"); geo = G4_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("G5")) {
                if (G5_json != null) { geo = G5_json.GetValue(postalcode).ToString(); }
                else { G5_json = getGeoDataSegment("G5_json"); geo = G5_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("G6")) {
                if (G6_json != null) { geo = G6_json.GetValue(postalcode).ToString(); }
                else { G6_json = getGeoDataSegment("G6_json"); geo = G6_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("G7")) {
                if (G7_json != null) { geo = G7_json.GetValue(postalcode).ToString(); }
                else { G7_json = getGeoDataSegment("G7_json"); geo = G7_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("G8")) {
                if (G8_json != null) { geo = G8_json.GetValue(postalcode).ToString(); }
                else { G8_json = getGeoDataSegment("G8_json"); geo = G8_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("G9")) {
                if (G9_json != null) { geo = G9_json.GetValue(postalcode).ToString(); }
                else { G9_json = getGeoDataSegment("G9_json"); geo = G9_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("H0")) {
                // H is also split into ten segments, so a session that looks up codes from H1 and
                // H2 holds two separately parsed objects in memory.
                if (H0_json != null) { geo = H0_json.GetValue(postalcode).ToString(); }
                else { H0_json = getGeoDataSegment("H0_json"); geo = H0_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("H1")) {
                if (H1_json != null) { geo = H1_json.GetValue(postalcode).ToString(); }
                else { H1_json = getGeoDataSegment("H1_json"); geo = H1_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("H2")) {
                if (H2_json != null) { geo = H2_json.GetValue(postalcode).ToString(); }
                else { H2_json = getGeoDataSegment("H2_json"); geo = H2_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("H3")) {
                if (H3_json != null) { geo = H3_json.GetValue(postalcode).ToString(); }
                else { H3_json = getGeoDataSegment("H3_json"); geo = H3_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("H4")) {
                if (H4_json != null) { geo = H4_json.GetValue(postalcode).ToString(); }
                else { H4_json = getGeoDataSegment("H4_json"); geo = H4_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("H5")) {
                if (H5_json != null) { geo = H5_json.GetValue(postalcode).ToString(); }
                else { H5_json = getGeoDataSegment("H5_json"); geo = H5_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("H6")) {
                if (H6_json != null) { geo = H6_json.GetValue(postalcode).ToString(); }
                else { H6_json = getGeoDataSegment("H6_json"); geo = H6_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("H7")) {
                if (H7_json != null) { geo = H7_json.GetValue(postalcode).ToString(); }
                else { H7_json = getGeoDataSegment("H7_json"); geo = H7_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("H8")) {
                if (H8_json != null) { geo = H8_json.GetValue(postalcode).ToString(); }
                else { H8_json = getGeoDataSegment("H8_json"); geo = H8_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("H9")) {
                if (H9_json != null) { geo = H9_json.GetValue(postalcode).ToString(); }
                else { H9_json = getGeoDataSegment("H9_json"); geo = H9_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("J0")) {
                if (J0_json != null) { geo = J0_json.GetValue(postalcode).ToString(); }
                else { J0_json = getGeoDataSegment("J0_json"); geo = J0_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("J1")) {
                if (J1_json != null) { geo = J1_json.GetValue(postalcode).ToString(); }
                else { J1_json = getGeoDataSegment("J1_json"); geo = J1_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("J2")) {
                if (J2_json != null) { geo = J2_json.GetValue(postalcode).ToString(); }
                else { J2_json = getGeoDataSegment("J2_json"); geo = J2_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("J3")) {
                if (J3_json != null) { geo = J3_json.GetValue(postalcode).ToString(); }
                else { J3_json = getGeoDataSegment("J3_json"); geo = J3_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("J4")) {
                if (J4_json != null) { geo = J4_json.GetValue(postalcode).ToString(); }
                else { J4_json = getGeoDataSegment("J4_json"); geo = J4_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("J5")) {
                if (J5_json != null) { geo = J5_json.GetValue(postalcode).ToString(); }
                else { J5_json = getGeoDataSegment("J5_json"); geo = J5_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("J6")) {
                if (J6_json != null) { geo = J6_json.GetValue(postalcode).ToString(); }
                else { J6_json = getGeoDataSegment("J6_json"); geo = J6_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("J7")) {
                if (J7_json != null) { geo = J7_json.GetValue(postalcode).ToString(); }
                else { J7_json = getGeoDataSegment("J7_json"); geo = J7_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("J8")) {
                if (J8_json != null) { geo = J8_json.GetValue(postalcode).ToString(); }
                else { J8_json = getGeoDataSegment("J8_json"); geo = J8_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("J9")) {
                if (J9_json != null) { geo = J9_json.GetValue(postalcode).ToString(); }
                else { J9_json = getGeoDataSegment("J9_json"); geo = J9_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("K0")) {
                // K codes pick one of ten segments by their second character, matching the K0 to
                // K9 fields declared above.
                if (K0_json != null) { geo = K0_json.GetValue(postalcode).ToString(); }
                else { K0_json = getGeoDataSegment("K0_json"); geo = K0_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("K1")) {
                if (K1_json != null) { geo = K1_json.GetValue(postalcode).ToString(); }
                else { K1_json = getGeoDataSegment("K1_json"); geo = K1_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("K2")) {
                if (K2_json != null) { geo = K2_json.GetValue(postalcode).ToString(); }
                else { K2_json = getGeoDataSegment("K2_json"); geo = K2_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("K3")) {
                if (K3_json != null) { geo = K3_json.GetValue(postalcode).ToString(); }
                else { K3_json = getGeoDataSegment("K3_json"); geo = K3_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("K4")) {
                if (K4_json != null) { geo = K4_json.GetValue(postalcode).ToString(); }
                else { K4_json = getGeoDataSegment("K4_json"); geo = K4_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("K5")) {
                if (K5_json != null) { geo = K5_json.GetValue(postalcode).ToString(); }
                else { K5_json = getGeoDataSegment("K5_json"); geo = K5_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("K6")) {
                if (K6_json != null) { geo = K6_json.GetValue(postalcode).ToString(); }
                else { K6_json = getGeoDataSegment("K6_json"); geo = K6_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("K7")) {
                if (K7_json != null) { geo = K7_json.GetValue(postalcode).ToString(); }
                else { K7_json = getGeoDataSegment("K7_json"); geo = K7_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("K8")) {
                if (K8_json != null) { geo = K8_json.GetValue(postalcode).ToString(); }
                else { K8_json = getGeoDataSegment("K8_json"); geo = K8_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("K9")) {
                if (K9_json != null) { geo = K9_json.GetValue(postalcode).ToString(); }
                else { K9_json = getGeoDataSegment("K9_json"); geo = K9_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("L0")) {
                if (L0_json != null) { geo = L0_json.GetValue(postalcode).ToString(); }
                else { L0_json = getGeoDataSegment("L0_json"); geo = L0_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("L1")) {
                if (L1_json != null) { geo = L1_json.GetValue(postalcode).ToString(); }
                else { L1_json = getGeoDataSegment("L1_json"); geo = L1_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("L2")) {
                if (L2_json != null) { geo = L2_json.GetValue(postalcode).ToString(); }
                else { L2_json = getGeoDataSegment("L2_json"); geo = L2_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("L3")) {
                if (L3_json != null) { geo = L3_json.GetValue(postalcode).ToString(); }
                else { L3_json = getGeoDataSegment("L3_json"); geo = L3_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("L4")) {
                if (L4_json != null) { geo = L4_json.GetValue(postalcode).ToString(); }
                else { L4_json = getGeoDataSegment("L4_json"); geo = L4_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("L5")) {
                if (L5_json != null) { geo = L5_json.GetValue(postalcode).ToString(); }
                else { L5_json = getGeoDataSegment("L5_json"); geo = L5_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("L6")) {
                if (L6_json != null) { geo = L6_json.GetValue(postalcode).ToString(); }
                else { L6_json = getGeoDataSegment("L6_json"); geo = L6_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("L7")) {
                if (L7_json != null) { geo = L7_json.GetValue(postalcode).ToString(); }
                else { L7_json = getGeoDataSegment("L7_json"); geo = L7_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("L8")) {
                if (L8_json != null) { geo = L8_json.GetValue(postalcode).ToString(); }
                else { L8_json = getGeoDataSegment("L8_json"); geo = L8_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("L9")) {
                if (L9_json != null) { geo = L9_json.GetValue(postalcode).ToString(); }
                else { L9_json = getGeoDataSegment("L9_json"); geo = L9_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("M")) {
                // Every M code shares the single M0 segment, because only the first letter is
                // tested. M0.json therefore has to contain keys for every second character for
                // those lookups to succeed.
                if (M0_json != null) { geo = M0_json.GetValue(postalcode).ToString(); }
                else { M0_json = getGeoDataSegment("M0_json"); geo = M0_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("N0")) {
                if (N0_json != null) { geo = N0_json.GetValue(postalcode).ToString(); }
                else { N0_json = getGeoDataSegment("N0_json"); geo = N0_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("N1")) {
                if (N1_json != null) { geo = N1_json.GetValue(postalcode).ToString(); }
                else { N1_json = getGeoDataSegment("N1_json"); geo = N1_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("N2")) {
                if (N2_json != null) { geo = N2_json.GetValue(postalcode).ToString(); }
                else { N2_json = getGeoDataSegment("N2_json"); geo = N2_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("N3")) {
                if (N3_json != null) { geo = N3_json.GetValue(postalcode).ToString(); }
                else { N3_json = getGeoDataSegment("N3_json"); geo = N3_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("N4")) {
                if (N4_json != null) { geo = N4_json.GetValue(postalcode).ToString(); }
                else { N4_json = getGeoDataSegment("N4_json"); geo = N4_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("N5")) {
                if (N5_json != null) { geo = N5_json.GetValue(postalcode).ToString(); }
                else { N5_json = getGeoDataSegment("N5_json"); geo = N5_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("N6")) {
                if (N6_json != null) { geo = N6_json.GetValue(postalcode).ToString(); }
                else { N6_json = getGeoDataSegment("N6_json"); geo = N6_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("N7")) {
                if (N7_json != null) { geo = N7_json.GetValue(postalcode).ToString(); }
                else { N7_json = getGeoDataSegment("N7_json"); geo = N7_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("N8")) {
                if (N8_json != null) { geo = N8_json.GetValue(postalcode).ToString(); }
                else { N8_json = getGeoDataSegment("N8_json"); geo = N8_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("N9")) {
                if (N9_json != null) { geo = N9_json.GetValue(postalcode).ToString(); }
                else { N9_json = getGeoDataSegment("N9_json"); geo = N9_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("P")) {
                // Like A, B, C and M, the letters P, R and S each map to one segment, loaded from
                // P0.json, R0.json or S0.json.
                if (P0_json != null) { geo = P0_json.GetValue(postalcode).ToString(); }
                else { P0_json = getGeoDataSegment("P0_json"); geo = P0_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("R")) {
                if (R0_json != null) { geo = R0_json.GetValue(postalcode).ToString(); }
                else { R0_json = getGeoDataSegment("R0_json"); geo = R0_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("S")) {
                if (S0_json != null) { geo = S0_json.GetValue(postalcode).ToString(); }
                else { S0_json = getGeoDataSegment("S0_json"); geo = S0_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("T0")) {
                // T is split by its second character into T0 through T9, each parsed separately on
                // first use.
                if (T0_json != null) { geo = T0_json.GetValue(postalcode).ToString(); }
                else { T0_json = getGeoDataSegment("T0_json"); geo = T0_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("T1")) {
                if (T1_json != null) { geo = T1_json.GetValue(postalcode).ToString(); }
                else { T1_json = getGeoDataSegment("T1_json"); geo = T1_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("T2")) {
                if (T2_json != null) { geo = T2_json.GetValue(postalcode).ToString(); }
                else { T2_json = getGeoDataSegment("T2_json"); geo = T2_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("T3")) {
                if (T3_json != null) { geo = T3_json.GetValue(postalcode).ToString(); }
                else { T3_json = getGeoDataSegment("T3_json"); geo = T3_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("T4")) {
                if (T4_json != null) { geo = T4_json.GetValue(postalcode).ToString(); }
                else { T4_json = getGeoDataSegment("T4_json"); geo = T4_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("T5")) {
                if (T5_json != null) { geo = T5_json.GetValue(postalcode).ToString(); }
                else { T5_json = getGeoDataSegment("T5_json"); geo = T5_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("T6")) {
                if (T6_json != null) { geo = T6_json.GetValue(postalcode).ToString(); }
                else { T6_json = getGeoDataSegment("T6_json"); geo = T6_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("T7")) {
                if (T7_json != null) { geo = T7_json.GetValue(postalcode).ToString(); }
                else { T7_json = getGeoDataSegment("T7_json"); geo = T7_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("T8")) {
                if (T8_json != null) { geo = T8_json.GetValue(postalcode).ToString(); }
                else { T8_json = getGeoDataSegment("T8_json"); geo = T8_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("T9")) {
                if (T9_json != null) { geo = T9_json.GetValue(postalcode).ToString(); }
                else { T9_json = getGeoDataSegment("T9_json"); geo = T9_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("V0")) {
                // V is also split into ten segments; V0 is only reached when the second character
                // is "0".
                if (V0_json != null) { geo = V0_json.GetValue(postalcode).ToString(); }
                else { V0_json = getGeoDataSegment("V0_json"); geo = V0_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("V1")) {
                if (V1_json != null) { geo = V1_json.GetValue(postalcode).ToString(); }
                else { V1_json = getGeoDataSegment("V1_json"); geo = V1_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("V2")) {
                if (V2_json != null) { geo = V2_json.GetValue(postalcode).ToString(); }
                else { V2_json = getGeoDataSegment("V2_json"); geo = V2_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("V3")) {
                if (V3_json != null) { geo = V3_json.GetValue(postalcode).ToString(); }
                else { V3_json = getGeoDataSegment("V3_json"); geo = V3_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("V4")) {
                if (V4_json != null) { geo = V4_json.GetValue(postalcode).ToString(); }
                else { V4_json = getGeoDataSegment("V4_json"); geo = V4_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("V5")) {
                if (V5_json != null) { geo = V5_json.GetValue(postalcode).ToString(); }
                else { V5_json = getGeoDataSegment("V5_json"); geo = V5_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("V6")) {
                if (V6_json != null) { geo = V6_json.GetValue(postalcode).ToString(); }
                else { V6_json = getGeoDataSegment("V6_json"); geo = V6_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("V7")) {
                if (V7_json != null) { geo = V7_json.GetValue(postalcode).ToString(); }
                else { V7_json = getGeoDataSegment("V7_json"); geo = V7_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("V8")) {
                if (V8_json != null) { geo = V8_json.GetValue(postalcode).ToString(); }
                else { V8_json = getGeoDataSegment("V8_json"); geo = V8_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("V9")) {
                if (V9_json != null) { geo = V9_json.GetValue(postalcode).ToString(); }
                else { V9_json = getGeoDataSegment("V9_json"); geo = V9_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("X")) {
                // X and Y each use a single segment selected by the first letter alone.
                if (X0_json != null) { geo = X0_json.GetValue(postalcode).ToString(); }
                else { X0_json = getGeoDataSegment("X0_json"); geo = X0_json.GetValue(postalcode).ToString(); }
            } else if (postalcode.StartsWith("Y")) {
                // This is the last branch. Any code whose start was not matched above leaves geo
                // as "", and no file is opened.
                if (Y0_json != null) { geo = Y0_json.GetValue(postalcode).ToString(); }
                else { Y0_json = getGeoDataSegment("Y0_json"); geo = Y0_json.GetValue(postalcode).ToString(); }
            }

        } catch (Exception ex) { Console.WriteLine(ex.StackTrace); throw ex; }

        // Reached only when no exception occurred. It holds the JSON value's string form: a string
        // value comes back as its bare text, while an object or array value comes back as
        // formatted JSON text.
        return geo;
    }

    /// <summary>
    /// Maps a field-style name to its file by replacing every "_" with ".", then reads and
    /// decompresses that file and parses its text as one JSON object. For example, "K1_json"
    /// becomes "K1.json" under the data directory.
    /// </summary>
    private JObject getGeoDataSegment(string what_file) {

        // Stays null and is returned only when the name check below fails.
        JObject jdata = null;

        // Null, or a name without "_", returns null instead of reading a file. getGeo would then
        // store that null and its next GetValue call would throw.
        if (what_file == null || !what_file.Contains("_")) { return jdata; }
                

        try {

            // JObject.Parse throws if the decompressed text is empty, is not valid JSON, or has a
            // root that is not an object, such as an array.
            return JObject.Parse(deCompressFile(new FileInfo(geocode_data_dir.FullName + Path.DirectorySeparatorChar + what_file.Replace("_", "."))));


        } catch (Exception ex) {
            // The stack trace goes to the console here, and getGeo's own catch writes a second one
            // before the exception reaches the caller.
            Console.WriteLine(ex.StackTrace);
            throw ex;
        }

    }

    /// <summary>
    /// Reads an entire gzip-compressed file into memory and returns the decompressed bytes as text.
    /// The file and gzip streams are disposed by their using blocks, and the memory buffer is
    /// closed in finally.
    /// </summary>
    private string deCompressFile(FileInfo fileInfo)
    {
        // Holds the decoded text. It is returned only after a complete read, because any exception
        // is rethrown before the return.
        string s = "";
        // Declared outside the try so that finally can close it even when reading or decompression
        // fails partway.
        MemoryStream destination = null;

        try
        {
            // OpenRead throws if the file is missing or cannot be opened, and that exception
            // propagates up through getGeoDataSegment and getGeo.
            using (FileStream source = fileInfo.OpenRead())
            {
                destination = new MemoryStream();
                // GZipStream throws when the file is not in gzip format, so a segment saved as
                // plain JSON fails here even though its name ends in .json.
                using (GZipStream sourceStream = new GZipStream(source, CompressionMode.Decompress))
                {
                    // Fixed 4096-byte chunk used to copy decompressed data into the memory stream.
                    byte[] ba = new byte[4096]; // buffer
                    int readBytes;
                    // Read returns 0 only at the end of the decompressed data, and each pass
                    // writes exactly the readBytes it received. For example, 10000 decompressed
                    // bytes arrive in reads of at most 4096 bytes each until the total reaches
                    // 10000.
                    while ((readBytes = sourceStream.Read(ba, 0, ba.Length)) != 0) { destination.Write(ba, 0, readBytes); }

                    // ASCII decoding turns each byte into one character, and bytes above 127
                    // become "?". Segment text is therefore reproduced exactly only when it is
                    // plain ASCII.
                    s = Encoding.ASCII.GetString(destination.ToArray());
                }
            }
        }
        catch (Exception ex) { throw ex; }
        finally
        {
            // Runs on both success and failure. It is guarded because the constructor above may
            // not have run if OpenRead threw first.
            if (destination != null) { destination.Close(); }
        }

        // A file that decompresses to zero bytes yields "", which JObject.Parse in
        // getGeoDataSegment then rejects.
        return s;
    }


    /// <summary>
    /// Reports the outcome of the construction-time file check. Lookups do not consult it.
    /// </summary>
    public bool isActive() {
        return active;
    }

    public string canadaGeoCodeLookupAX(string postalcode) {
        // Returns the normalized lookup result directly; exceptions from loading or missing keys
        // propagate to the caller.
        return getGeo(postalcode);
    }

    /// <summary>
    /// Delivers the same result as canadaGeoCodeLookupAX through a ref parameter instead of a
    /// return value. Any prior value of result is ignored.
    /// </summary>
    public void canadaGeoCodeLookup(string postalcode, ref string result)
    {
        // If getGeo throws, the assignment does not happen, and result keeps whatever value the
        // caller passed in.
        result = getGeo(postalcode);
    }

}
