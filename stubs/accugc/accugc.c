/* Stand-in for the AccuGeoCode engine, ACCUGC.DLL, which can't be had here.
 * It reads one plain text file, accugc.txt, in the folder given to agc_open:
 * the data's date on the first line, then a record a line, comma-separated,
 * in the order of agc_data's fields up to side_flag, sorted by zip_code1.
 * Built with gcc -shared -fPIC into the output folder as ACCUGC.DLL. */

#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define AGC_DATA_FILE "accugc.txt"
#define AGC_MAX_HANDLES 16
#define AGC_FIELDS 16

typedef struct
{
    char zip_code1[11];
    long long latitude_from;
    long long longitude_from;
    long long latitude_to;
    long long longitude_to;
    char state_abbrev[3];
    char county_name[33];
    char state_fips[3];
    char county_fips[4];
    char tlid[11];
    char carrier_route[5];
    char pmsa_code[5];
    char cmsa_code[5];
    char tract_number[7];
    char block_number[5];
    char side_flag;
    double dec_latlong[4];
    int deg_latlong[12];
} agc_data;

typedef struct
{
    char zip_code[11];
    int match_level;
    int record_count;
    agc_data record;
} agc_inquiry_data;

typedef struct
{
    char datapath[256];
    char errormsg[256];
} agc_open_data;

typedef struct
{
    int used;
    char date[7];
    agc_data *records;
    int count;
    agc_data *kept;
    int kept_count;
    int scroll_pos;
} agc_handle;

static agc_handle handles[AGC_MAX_HANDLES];

static agc_handle *get_handle(int hnd)
{
    if (hnd < 1 || hnd > AGC_MAX_HANDLES || !handles[hnd - 1].used)
        return NULL;
    return &handles[hnd - 1];
}

static void copy_field(char *dest, size_t size, const char *src)
{
    strncpy(dest, src, size - 1);
    dest[size - 1] = '\0';
}

/* splits a line at its commas, in place; returns the number of fields */
static int split_line(char *line, char **fields)
{
    int n = 0;

    line[strcspn(line, "\r\n")] = '\0';
    fields[n++] = line;
    while (n < AGC_FIELDS && (line = strchr(line, ',')) != NULL)
    {
        *line++ = '\0';
        fields[n++] = line;
    }
    return n;
}

static int parse_record(char *line, agc_data *rec)
{
    char *f[AGC_FIELDS];

    if (split_line(line, f) != AGC_FIELDS)
        return 0;
    memset(rec, 0, sizeof *rec);
    copy_field(rec->zip_code1, sizeof rec->zip_code1, f[0]);
    rec->latitude_from = atoll(f[1]);
    rec->longitude_from = atoll(f[2]);
    rec->latitude_to = atoll(f[3]);
    rec->longitude_to = atoll(f[4]);
    copy_field(rec->state_abbrev, sizeof rec->state_abbrev, f[5]);
    copy_field(rec->county_name, sizeof rec->county_name, f[6]);
    copy_field(rec->state_fips, sizeof rec->state_fips, f[7]);
    copy_field(rec->county_fips, sizeof rec->county_fips, f[8]);
    copy_field(rec->tlid, sizeof rec->tlid, f[9]);
    copy_field(rec->carrier_route, sizeof rec->carrier_route, f[10]);
    copy_field(rec->pmsa_code, sizeof rec->pmsa_code, f[11]);
    copy_field(rec->cmsa_code, sizeof rec->cmsa_code, f[12]);
    copy_field(rec->tract_number, sizeof rec->tract_number, f[13]);
    copy_field(rec->block_number, sizeof rec->block_number, f[14]);
    rec->side_flag = f[15][0];
    return 1;
}

int agc_open(agc_open_data *open)
{
    char path[300];
    char line[512];
    agc_data rec;
    agc_handle *h;
    FILE *file;
    int i;

    for (i = 0; i < AGC_MAX_HANDLES && handles[i].used; i++)
        ;
    if (i == AGC_MAX_HANDLES)
    {
        copy_field(open->errormsg, sizeof open->errormsg, "no free handle");
        return -2;
    }

    snprintf(path, sizeof path, "%s/%s", open->datapath, AGC_DATA_FILE);
    file = fopen(path, "r");
    if (file == NULL || fgets(line, sizeof line, file) == NULL)
    {
        snprintf(open->errormsg, sizeof open->errormsg, "no readable data in %.200s", open->datapath);
        if (file != NULL)
            fclose(file);
        return -1;
    }

    h = &handles[i];
    memset(h, 0, sizeof *h);
    line[strcspn(line, "\r\n")] = '\0';
    copy_field(h->date, sizeof h->date, line);
    while (fgets(line, sizeof line, file) != NULL)
    {
        if (!parse_record(line, &rec))
            continue;
        h->records = realloc(h->records, (h->count + 1) * sizeof rec);
        h->records[h->count++] = rec;
    }
    fclose(file);

    h->kept = malloc((h->count + 1) * sizeof rec);
    h->scroll_pos = h->count;
    h->used = 1;
    return i + 1;
}

int agc_close(int hnd)
{
    agc_handle *h = get_handle(hnd);

    if (h == NULL)
        return -1;
    free(h->records);
    free(h->kept);
    memset(h, 0, sizeof *h);
    return 0;
}

void agc_date(int hnd, char *date)
{
    agc_handle *h = get_handle(hnd);

    strcpy(date, h != NULL ? h->date : "");
}

void agc_version(char *version, int len)
{
    snprintf(version, len, "AccuGeoCode stand-in 1.0");
}

/* keeps the records whose zip_code1 begins with the inquiry's zip_code */
static int keep_records(int hnd, agc_inquiry_data *inquiry, int midpoint)
{
    agc_handle *h = get_handle(hnd);
    size_t len;
    agc_data *rec;
    int i;

    if (h == NULL)
        return -1;
    len = strlen(inquiry->zip_code);
    h->kept_count = 0;
    for (i = 0; i < h->count; i++)
    {
        if (strncmp(h->records[i].zip_code1, inquiry->zip_code, len) != 0)
            continue;
        rec = &h->kept[h->kept_count++];
        *rec = h->records[i];
        if (midpoint)
        {
            rec->latitude_from = rec->latitude_to = (rec->latitude_from + rec->latitude_to) / 2;
            rec->longitude_from = rec->longitude_to = (rec->longitude_from + rec->longitude_to) / 2;
        }
    }
    inquiry->record_count = h->kept_count;
    return 0;
}

int agc_inquiry(int hnd, agc_inquiry_data *inquiry)
{
    return keep_records(hnd, inquiry, 0);
}

int agc_midpoint(int hnd, agc_inquiry_data *inquiry)
{
    return keep_records(hnd, inquiry, 1);
}

int agc_record(int hnd, agc_data *rec, int recnum)
{
    agc_handle *h = get_handle(hnd);

    if (h == NULL || recnum < 1 || recnum > h->kept_count)
        return 1;
    *rec = h->kept[recnum - 1];
    return 0;
}

int agc_scroll_first(int hnd, agc_data *rec, const char *start_pos)
{
    agc_handle *h = get_handle(hnd);

    if (h == NULL)
        return 1;
    for (h->scroll_pos = 0; h->scroll_pos < h->count; h->scroll_pos++)
    {
        if (strcmp(h->records[h->scroll_pos].zip_code1, start_pos) >= 0)
        {
            *rec = h->records[h->scroll_pos];
            return 0;
        }
    }
    return 1;
}

int agc_scroll_next(int hnd, agc_data *rec)
{
    agc_handle *h = get_handle(hnd);

    if (h == NULL || h->scroll_pos + 1 >= h->count)
        return 1;
    *rec = h->records[++h->scroll_pos];
    return 0;
}
