/*
 * Stand-in for sg50AdminDll_v22.dll, the native client of the accounts data service, with the
 * data service itself behind it, in process. It exports only what teldaLix imports.
 *
 * It serves one host: SG50_DATA_SERVICE_HOST, else "localhost". It reads its data from the plain
 * file named by SG50_DATA_FILE (read again whenever that names another file), one record a line,
 * fields split by '|', blank lines and lines starting with '#' skipped:
 *
 *   company|id|name|path|backup enabled 0/1|deleted 0/1|data version
 *   backup|id|company id|time yyyy-MM-dd HH:mm:ss|backup file|size bytes|data version
 *   checkdata|id|company id|time|errors|warnings|comments|data version
 *   user|id|company id|user name|client machine|login time
 *   drives|CDE                      (the server's fixed drives)
 *
 * Settings, backup-type settings, proxy settings and the companies' backup flags are kept in
 * memory only. Times compare as text, so the file writes them as yyyy-MM-dd HH:mm:ss.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define EXPORT __attribute__((visibility("default")))
#define TEXT 256
#define MAX_CRITERIA 16

enum { R_UNSUPPORTED = 0, R_SUCCESS = 1, R_CONNECTION_ERROR = 2, R_NOT_CONNECTED = 5, R_NOT_FOUND = 6 };
enum { K_COMPANY, K_BACKUP, K_CHECKDATA, K_USER, K_NONE };
enum { ST_STOPPED = 1, ST_RUNNING = 4 };

/* ColumnName in teldaLix */
enum { C_ID, C_COMPANYNAME, C_DATEANDTIME, C_BACKUPPATH, C_SIZE, C_ERRORS, C_WARNINGS, C_COMMENTS, C_USER,
       C_PCNAME, C_LOGINTIME, C_BACKUPENABLED, C_PATH, C_COMPANYID, C_DATAMODE, C_SNAPSHOTID, C_CONNECTIONTYPE,
       C_DATAVERSION, C_DELETED };

typedef struct
{
    int kind;
    uint32_t id, company_id, errors, warnings, comments;
    int backup_enabled, deleted;
    int64_t size;
    char name[TEXT], path[TEXT], time[TEXT], client[TEXT], version[TEXT];
} row_t;

typedef struct { uint32_t column; int descending; } sort_t;
typedef struct { uint32_t column, op; char value[TEXT]; } filter_t;

typedef void (*query_cb)(const char *query, uint32_t id, uint32_t companyId, const char *username, const char *machinename,
                         const char *time, const char *company, int backupEnabled, const char *filename, const char *path,
                         uint32_t backupStatus, int64_t sizeBytes, uint32_t errors, uint32_t warnings, uint32_t comments,
                         const char *version);
typedef void (*settings_cb)(int dailyEnabled, const char *dailyTime, int regularEnabled, int intervalHours, const char *startingAt,
                            int deleteBackupsDays, int deleteCheckDataDays, char drive, int spaceLimitGB, int limitReached);
typedef void (*proxy_cb)(int useProxy, const char *address, const char *user, const char *password, const char *domain);
typedef void (*closed_cb)(int64_t *connectionId);
typedef void (*users_cb)(uint32_t id, const char *username, const char *ip, const char *loginTime, const char *company);

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static char loaded_file[1024];
static row_t *rows;
static int row_count;
static char drives[27];

static int service_status = ST_RUNNING;
static int admin_connected;
static int64_t admin_connection_id;
static closed_cb on_closed;

static sort_t sorts[MAX_CRITERIA];
static int sort_count;
static filter_t filters[MAX_CRITERIA];
static int filter_count;
static uint32_t ids[4096];
static int id_flags[4096];
static int id_count;

static int daily_enabled = 1, regular_enabled = 0, interval_hours = 4, delete_backups_days = 30, delete_checkdata_days = 30;
static int space_limit_gb = 10;
static char daily_time[TEXT] = "22:00", starting_at[TEXT] = "09:00", backup_drive = 'C';
static int backup_types[8] = { 1, 1, 1, 1, 1, 1, 0, 1 };
static int use_proxy;
static char proxy_address[TEXT], proxy_domain[TEXT], proxy_user[TEXT], proxy_password[TEXT];

static void copy(char *to, const char *from)
{
    snprintf(to, TEXT, "%s", from ? from : "");
}

static const char *served_host(void)
{
    const char *host = getenv("SG50_DATA_SERVICE_HOST");
    return host && *host ? host : "localhost";
}

/* Splits line at '|' into at most max fields, in place. */
static int split(char *line, char **fields, int max)
{
    int n = 0;
    line[strcspn(line, "\r\n")] = 0;
    while (n < max)
    {
        fields[n++] = line;
        char *bar = strchr(line, '|');
        if (!bar)
        {
            break;
        }
        *bar = 0;
        line = bar + 1;
    }
    return n;
}

static void load_data(void)
{
    const char *file = getenv("SG50_DATA_FILE");
    if (!file || strcmp(file, loaded_file) == 0)
    {
        return;
    }
    snprintf(loaded_file, sizeof loaded_file, "%s", file);
    free(rows);
    rows = NULL;
    row_count = 0;
    drives[0] = 0;
    FILE *f = fopen(file, "r");
    if (!f)
    {
        return;
    }
    char line[2048];
    char *v[8];
    while (fgets(line, sizeof line, f))
    {
        if (line[0] == '#' || line[0] == '\n' || line[0] == '\r')
        {
            continue;
        }
        int n = split(line, v, 8);
        if (strcmp(v[0], "drives") == 0 && n > 1)
        {
            snprintf(drives, sizeof drives, "%s", v[1]);
            continue;
        }
        row_t r;
        memset(&r, 0, sizeof r);
        r.kind = K_NONE;
        if (strcmp(v[0], "company") == 0 && n >= 7)
        {
            r.kind = K_COMPANY;
            r.id = r.company_id = atoi(v[1]);
            copy(r.name, v[2]);
            copy(r.path, v[3]);
            r.backup_enabled = atoi(v[4]);
            r.deleted = atoi(v[5]);
            copy(r.version, v[6]);
        }
        else if (strcmp(v[0], "backup") == 0 && n >= 7)
        {
            r.kind = K_BACKUP;
            r.id = atoi(v[1]);
            r.company_id = atoi(v[2]);
            copy(r.time, v[3]);
            copy(r.path, v[4]);
            r.size = atoll(v[5]);
            copy(r.version, v[6]);
        }
        else if (strcmp(v[0], "checkdata") == 0 && n >= 8)
        {
            r.kind = K_CHECKDATA;
            r.id = atoi(v[1]);
            r.company_id = atoi(v[2]);
            copy(r.time, v[3]);
            r.errors = atoi(v[4]);
            r.warnings = atoi(v[5]);
            r.comments = atoi(v[6]);
            copy(r.version, v[7]);
        }
        else if (strcmp(v[0], "user") == 0 && n >= 6)
        {
            r.kind = K_USER;
            r.id = atoi(v[1]);
            r.company_id = atoi(v[2]);
            copy(r.client, v[4]);
            copy(r.time, v[5]);
            copy(r.name, v[3]);
        }
        if (r.kind != K_NONE)
        {
            rows = realloc(rows, sizeof(row_t) * (row_count + 1));
            rows[row_count++] = r;
        }
    }
    fclose(f);
}

static const row_t *company_of(const row_t *r)
{
    for (int i = 0; i < row_count; i++)
    {
        if (rows[i].kind == K_COMPANY && rows[i].id == r->company_id)
        {
            return &rows[i];
        }
    }
    return NULL;
}

static const char *company_name(const row_t *r)
{
    const row_t *c = company_of(r);
    return c ? c->name : "";
}

static int kind_of(const char *type)
{
    if (strcmp(type, "Company") == 0) return K_COMPANY;
    if (strcmp(type, "Backup") == 0) return K_BACKUP;
    if (strcmp(type, "CheckDataResult") == 0) return K_CHECKDATA;
    if (strcmp(type, "User") == 0) return K_USER;
    return K_NONE;
}

/* A column's value: a number where the column is numeric (returns 1), else text. */
static int column_value(const row_t *r, uint32_t column, int64_t *number, const char **text)
{
    *number = 0;
    *text = "";
    switch (column)
    {
        case C_ID: *number = r->id; return 1;
        case C_COMPANYID: *number = r->company_id; return 1;
        case C_SIZE: *number = r->size; return 1;
        case C_ERRORS: *number = r->errors; return 1;
        case C_WARNINGS: *number = r->warnings; return 1;
        case C_COMMENTS: *number = r->comments; return 1;
        case C_BACKUPENABLED: *number = r->backup_enabled; return 1;
        case C_DELETED: *number = r->deleted; return 1;
        case C_COMPANYNAME: *text = company_name(r); return 0;
        case C_DATEANDTIME: case C_LOGINTIME: *text = r->time; return 0;
        case C_BACKUPPATH: case C_PATH: *text = r->path; return 0;
        case C_USER: *text = r->kind == K_USER ? r->name : ""; return 0;
        case C_PCNAME: *text = r->client; return 0;
        case C_DATAVERSION: *text = r->version; return 0;
        default: return 1;
    }
}

static int compare_column(const row_t *a, const row_t *b, uint32_t column)
{
    int64_t na, nb;
    const char *ta, *tb;
    if (column_value(a, column, &na, &ta))
    {
        column_value(b, column, &nb, &tb);
        return na < nb ? -1 : na > nb;
    }
    column_value(b, column, &nb, &tb);
    return strcasecmp(ta, tb);
}

static int compare_rows(const void *x, const void *y)
{
    const row_t *a = *(const row_t * const *)x, *b = *(const row_t * const *)y;
    for (int i = 0; i < sort_count; i++)
    {
        int c = compare_column(a, b, sorts[i].column);
        if (c)
        {
            return sorts[i].descending ? -c : c;
        }
    }
    return a->id < b->id ? -1 : a->id > b->id;
}

/* FilterOperator in teldaLix: Equal, NotEqual, GreaterThan, LessThan, GreaterOrEqualThan, LessOrEqualTo */
static int passes(const row_t *r)
{
    for (int i = 0; i < filter_count; i++)
    {
        int64_t number;
        const char *text;
        int c = column_value(r, filters[i].column, &number, &text)
            ? (number < atoll(filters[i].value) ? -1 : number > atoll(filters[i].value))
            : strcasecmp(text, filters[i].value);
        int ok;
        switch (filters[i].op)
        {
            case 0: ok = c == 0; break;
            case 1: ok = c != 0; break;
            case 2: ok = c > 0; break;
            case 3: ok = c < 0; break;
            case 4: ok = c >= 0; break;
            case 5: ok = c <= 0; break;
            default: ok = 1; break;
        }
        if (!ok)
        {
            return 0;
        }
    }
    return 1;
}

/* The rows of a kind that pass the filters, sorted; the caller frees the list. */
static const row_t **select_rows(int kind, int *count)
{
    const row_t **list = malloc(sizeof(row_t *) * (row_count + 1));
    *count = 0;
    for (int i = 0; i < row_count; i++)
    {
        if (rows[i].kind == kind && passes(&rows[i]))
        {
            list[(*count)++] = &rows[i];
        }
    }
    qsort(list, *count, sizeof(row_t *), compare_rows);
    return list;
}

static int64_t total_backup_bytes(void)
{
    int64_t total = 0;
    for (int i = 0; i < row_count; i++)
    {
        if (rows[i].kind == K_BACKUP)
        {
            total += rows[i].size;
        }
    }
    return total;
}

static int listed(uint32_t id, int *flag)
{
    for (int i = 0; i < id_count; i++)
    {
        if (ids[i] == id)
        {
            if (flag)
            {
                *flag = id_flags[i];
            }
            return 1;
        }
    }
    return 0;
}

/* ---- connection ---- */

static int connect_to(const char *host)
{
    pthread_mutex_lock(&lock);
    int result = R_CONNECTION_ERROR;
    if (host && strcasecmp(host, served_host()) == 0 && service_status == ST_RUNNING)
    {
        load_data();
        admin_connected = 1;
        admin_connection_id++;
        result = R_SUCCESS;
    }
    pthread_mutex_unlock(&lock);
    return result;
}

EXPORT int AdminConnect(const char *host, const char *appName) { return connect_to(host); }
EXPORT int AdminConnect_Raw(const char *host, const char *appName) { return connect_to(host); }
EXPORT void AdminDisconnect(void) { admin_connected = 0; }
EXPORT int AdminIsConnected(void) { return admin_connected; }
EXPORT void AdminSetConnectionClosedCallback(closed_cb callback) { on_closed = callback; }
EXPORT void SelectConnection(int id) { }

/* ---- queries ---- */

EXPORT int AdminClearSortCriteria(void) { sort_count = 0; return R_SUCCESS; }
EXPORT int AdminClearFilterCriteria(void) { filter_count = 0; return R_SUCCESS; }

EXPORT int AdminAddSortCriterion(uint32_t column, int descending)
{
    if (sort_count < MAX_CRITERIA)
    {
        sorts[sort_count].column = column;
        sorts[sort_count++].descending = descending;
    }
    return R_SUCCESS;
}

EXPORT int AdminAddFilterCriterion(uint32_t column, uint32_t op, const char *value)
{
    if (filter_count < MAX_CRITERIA)
    {
        filters[filter_count].column = column;
        filters[filter_count].op = op;
        copy(filters[filter_count++].value, value);
    }
    return R_SUCCESS;
}

EXPORT int AdminQueryData(query_cb callback, const char *type, uint32_t start, uint32_t count, uint32_t *total)
{
    if (!admin_connected)
    {
        return R_NOT_CONNECTED;
    }
    int kind = kind_of(type);
    if (kind == K_NONE)
    {
        return R_UNSUPPORTED;
    }
    pthread_mutex_lock(&lock);
    int n;
    const row_t **list = select_rows(kind, &n);
    *total = n;
    for (uint32_t i = start; i < (uint32_t)n && i - start < count; i++)
    {
        const row_t *r = list[i];
        const row_t *c = company_of(r);
        callback(type, r->id, r->company_id, kind == K_USER ? r->name : "", r->client, r->time, company_name(r),
                 c ? c->backup_enabled : 0, kind == K_BACKUP ? r->path : "", c ? c->path : "", 0, r->size,
                 r->errors, r->warnings, r->comments, r->version);
    }
    free(list);
    pthread_mutex_unlock(&lock);
    return R_SUCCESS;
}

EXPORT int AdminGetCount(const char *type, uint32_t *count)
{
    if (!admin_connected)
    {
        return R_NOT_CONNECTED;
    }
    pthread_mutex_lock(&lock);
    int n;
    free(select_rows(kind_of(type), &n));
    *count = n;
    pthread_mutex_unlock(&lock);
    return R_SUCCESS;
}

EXPORT void AdminClearIds(void) { id_count = 0; }

EXPORT void AdminAddId(uint32_t id, int flag)
{
    if (id_count < 4096)
    {
        id_flags[id_count] = flag;
        ids[id_count++] = id;
    }
}

EXPORT int AdminFlushBackupEnabled(void)
{
    if (!admin_connected)
    {
        return R_NOT_CONNECTED;
    }
    pthread_mutex_lock(&lock);
    for (int i = 0; i < row_count; i++)
    {
        int flag;
        if (rows[i].kind == K_COMPANY && listed(rows[i].id, &flag))
        {
            rows[i].backup_enabled = flag;
        }
    }
    pthread_mutex_unlock(&lock);
    return R_SUCCESS;
}

EXPORT int AdminDeleteDataFlush(const char *type, int idsSelected)
{
    if (!admin_connected)
    {
        return R_NOT_CONNECTED;
    }
    pthread_mutex_lock(&lock);
    int kind = kind_of(type), kept = 0;
    for (int j = 0; j < id_count; j++)
    {
        int found = 0;
        for (int i = 0; i < row_count; i++)
        {
            found |= rows[i].kind == kind && rows[i].id == ids[j];
        }
        if (!found)
        {
            pthread_mutex_unlock(&lock);
            return R_NOT_FOUND;
        }
    }
    for (int i = 0; i < row_count; i++)
    {
        if (!(rows[i].kind == kind && listed(rows[i].id, NULL)))
        {
            rows[kept++] = rows[i];
        }
    }
    row_count = kept;
    pthread_mutex_unlock(&lock);
    return R_SUCCESS;
}

EXPORT int AdminGetTotalBackupBytes(int64_t *bytes)
{
    if (!admin_connected)
    {
        return R_NOT_CONNECTED;
    }
    pthread_mutex_lock(&lock);
    *bytes = total_backup_bytes();
    pthread_mutex_unlock(&lock);
    return R_SUCCESS;
}

EXPORT int AdminGetServerDrives(char *buffer, int length)
{
    if (!admin_connected)
    {
        return R_NOT_CONNECTED;
    }
    memset(buffer, 0, length);
    strncpy(buffer, drives, length);
    return R_SUCCESS;
}

/* ---- settings ---- */

EXPORT int AdminGetSettings(settings_cb callback)
{
    if (!admin_connected)
    {
        return R_NOT_CONNECTED;
    }
    int limit_reached = total_backup_bytes() >= (int64_t)space_limit_gb << 30;
    callback(daily_enabled, daily_time, regular_enabled, interval_hours, starting_at, delete_backups_days,
             delete_checkdata_days, backup_drive, space_limit_gb, limit_reached);
    return R_SUCCESS;
}

EXPORT int AdminSetSettings(int dailyEnabled, const char *dailyTime, int regularEnabled, int intervalHours, const char *startingAt,
                            int deleteBackupsDays, int deleteCheckDataDays, char drive, int spaceLimitGB)
{
    if (!admin_connected)
    {
        return R_NOT_CONNECTED;
    }
    daily_enabled = dailyEnabled;
    copy(daily_time, dailyTime);
    regular_enabled = regularEnabled;
    interval_hours = intervalHours;
    copy(starting_at, startingAt);
    delete_backups_days = deleteBackupsDays;
    delete_checkdata_days = deleteCheckDataDays;
    backup_drive = drive;
    space_limit_gb = spaceLimitGB;
    return R_SUCCESS;
}

EXPORT int AdminGetBackupTypeSettings(int *accounts, int *reports, int *layouts, int *attachments, int *images, int *archives,
                                      int *tmail, int *hmrc)
{
    if (!admin_connected)
    {
        return R_NOT_CONNECTED;
    }
    int *out[8] = { accounts, reports, layouts, attachments, images, archives, tmail, hmrc };
    for (int i = 0; i < 8; i++)
    {
        *out[i] = backup_types[i];
    }
    return R_SUCCESS;
}

EXPORT int AdminSetBackupTypeSettings(int accounts, int reports, int layouts, int attachments, int images, int archives,
                                      int tmail, int hmrc)
{
    if (!admin_connected)
    {
        return R_NOT_CONNECTED;
    }
    int in[8] = { accounts, reports, layouts, attachments, images, archives, tmail, hmrc };
    memcpy(backup_types, in, sizeof in);
    return R_SUCCESS;
}

EXPORT int ADMSetProxy(int useProxy, const char *address, const char *domain, const char *user, const char *password)
{
    if (!admin_connected)
    {
        return R_NOT_CONNECTED;
    }
    use_proxy = useProxy;
    copy(proxy_address, address);
    copy(proxy_domain, domain);
    copy(proxy_user, user);
    copy(proxy_password, password);
    return R_SUCCESS;
}

EXPORT int AdminGetProxySettings(proxy_cb callback)
{
    if (!admin_connected)
    {
        return R_NOT_CONNECTED;
    }
    callback(use_proxy, proxy_address, proxy_user, proxy_password, proxy_domain);
    return R_SUCCESS;
}

/* ---- control service ---- */

static int served(const char *host)
{
    return host && strcasecmp(host, served_host()) == 0;
}

EXPORT int ControlConnect(const char *host, const char *appName)
{
    load_data();
    return served(host) ? R_SUCCESS : R_CONNECTION_ERROR;
}

EXPORT int ControlStartDataService(const char *host)
{
    if (!served(host))
    {
        return R_CONNECTION_ERROR;
    }
    service_status = ST_RUNNING;
    return R_SUCCESS;
}

EXPORT int ControlShutdownDataService(const char *host)
{
    if (!served(host))
    {
        return R_CONNECTION_ERROR;
    }
    service_status = ST_STOPPED;
    if (admin_connected)
    {
        admin_connected = 0;
        if (on_closed)
        {
            int64_t id = admin_connection_id;
            on_closed(&id);
        }
    }
    return R_SUCCESS;
}

EXPORT int ControlGetServiceStatus(const char *host, uint32_t *status)
{
    if (!served(host))
    {
        return R_CONNECTION_ERROR;
    }
    *status = service_status;
    return R_SUCCESS;
}

EXPORT int ControlGetConnectedUsers(const char *host, users_cb callback)
{
    if (!served(host))
    {
        return R_CONNECTION_ERROR;
    }
    pthread_mutex_lock(&lock);
    for (int i = 0; i < row_count; i++)
    {
        if (rows[i].kind == K_USER)
        {
            callback(rows[i].id, rows[i].name, rows[i].client, rows[i].time, company_name(&rows[i]));
        }
    }
    pthread_mutex_unlock(&lock);
    return R_SUCCESS;
}
