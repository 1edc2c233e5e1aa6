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
 *   account|user|password           (the one sign-in that Authenticate accepts)
 *
 * Files are uploaded to and downloaded from the folder SG50_SERVER_FOLDER; QueryCrashDumps lists the
 * folder SG50_DUMP_FOLDER. Discovery announces the service once to a callback when it registers and
 * again whenever the service is started. There is no backup engine and no syncing client behind
 * this stand-in, so it never raises backup/restore notifications or debug events: registering for
 * them is accepted and nothing more.
 * Settings, backup-type settings, proxy settings and the companies' backup flags are kept in
 * memory only. Times compare as text, so the file writes them as yyyy-MM-dd HH:mm:ss.
 */
#include <dirent.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))
#define TEXT 256
#define MAX_CRITERIA 16

enum { R_UNSUPPORTED = 0, R_SUCCESS = 1, R_CONNECTION_ERROR = 2, R_ACCESS_DENIED = 3, R_NOT_CONNECTED = 5, R_NOT_FOUND = 6 };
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
typedef void (*discovery_cb)(const char *sourceIp, uint32_t messageType, uint32_t param, uint32_t startupFlags, uint32_t flags,
                             const char *version, const char *connectedToIp, short companies, uint32_t upTimeMins, const char *machineName);

/* The requests the service counts, by request type. */
enum { Q_CONNECT, Q_QUERY, Q_COUNT, Q_BACKUP_ENABLED, Q_DELETE, Q_GET_SETTINGS, Q_SET_SETTINGS, Q_GET_PROXY, Q_SET_PROXY,
       Q_TOTAL_BYTES, Q_DRIVES, Q_UPLOAD, Q_DOWNLOAD, Q_AUTHENTICATE, Q_REQUESTS };
static const char *request_names[Q_REQUESTS] = { "Connect", "QueryData", "GetCount", "SetBackupEnabled", "DeleteData",
    "GetSettings", "SetSettings", "GetProxySettings", "SetProxySettings", "GetTotalBackupBytes", "GetServerDrives",
    "UploadFile", "DownloadFile", "Authenticate" };
static uint32_t request_counts[Q_REQUESTS];
static time_t started;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static char loaded_file[1024];
static row_t *rows;
static int row_count;
static char drives[27];

static int service_status = ST_RUNNING;
static int admin_connected;
static int64_t admin_connection_id;
static closed_cb on_closed;
static char admin_app[TEXT];
static time_t admin_since;
static int app_type;
static discovery_cb on_discovery;
static char account_user[TEXT] = "", account_password[TEXT] = "";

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

__attribute__((constructor)) static void on_load(void)
{
    started = time(NULL);
}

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
        if (strcmp(v[0], "account") == 0 && n > 2)
        {
            copy(account_user, v[1]);
            copy(account_password, v[2]);
            continue;
        }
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

static int connect_to(const char *host, const char *appName)
{
    pthread_mutex_lock(&lock);
    request_counts[Q_CONNECT]++;
    int result = R_CONNECTION_ERROR;
    if (host && strcasecmp(host, served_host()) == 0 && service_status == ST_RUNNING)
    {
        load_data();
        admin_connected = 1;
        admin_connection_id++;
        copy(admin_app, appName);
        admin_since = time(NULL);
        result = R_SUCCESS;
    }
    pthread_mutex_unlock(&lock);
    return result;
}

EXPORT int AdminConnect(const char *host, const char *appName) { return connect_to(host, appName); }
EXPORT int AdminConnect_Raw(const char *host, const char *appName) { return connect_to(host, appName); }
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
    request_counts[Q_QUERY]++;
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
    request_counts[Q_COUNT]++;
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
    request_counts[Q_BACKUP_ENABLED]++;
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
    request_counts[Q_DELETE]++;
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
    request_counts[Q_TOTAL_BYTES]++;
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
    request_counts[Q_DRIVES]++;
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
    request_counts[Q_GET_SETTINGS]++;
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
    request_counts[Q_SET_SETTINGS]++;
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
    request_counts[Q_SET_PROXY]++;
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
    request_counts[Q_GET_PROXY]++;
    if (!admin_connected)
    {
        return R_NOT_CONNECTED;
    }
    callback(use_proxy, proxy_address, proxy_user, proxy_password, proxy_domain);
    return R_SUCCESS;
}

/* ---- control service ---- */

static void announce(void)
{
    if (!on_discovery)
    {
        return;
    }
    char machine[TEXT] = "";
    gethostname(machine, sizeof machine - 1);
    short companies = 0;
    for (int i = 0; i < row_count; i++)
    {
        companies += rows[i].kind == K_COMPANY && !rows[i].deleted;
    }
    on_discovery("127.0.0.1", 1, 1, 0, 0, "22.0", "", companies, (uint32_t)((time(NULL) - started) / 60), machine);
}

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
    announce();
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

/* ---- diagnostics ---- */

typedef void (*reg_settings_cb)(int, int, int, int, int, int, int, int, int, int, int, int, int, int, int, int, int timeoutMs,
                                int, int, int, int, int);
typedef void (*thread_cb)(uint32_t threadId, const char *description, int wasStarted, uint32_t lastShutdownCheckSecs);
typedef void (*connection_cb)(uint32_t id, const char *ip, uint32_t connectedSecs, const char *user, const char *dataset, const char *type);
typedef void (*company_ex_cb)(int id, const char *path, int backupExclusion, const char *company, int dataMode, int cloudEnabled,
                              const char *cloudClientId, int syncSettings, int priorityLevel, const char *lastCloudActivityTime,
                              const char *dataSyncState, const char *fileSyncState, const char *verbSyncState, int initialTransferComplete,
                              int lockDown, int opInProgress, int dataMajorVersion, int notComplete, int notUploaded, int notCommitted,
                              int hasLock, const char *lastClashOwner);
typedef void (*session_cb)(int connectionId, const char *host, const char *file, int writable);
typedef void (*memory_cb)(uint32_t workingSetSize, uint32_t privateUsage);
typedef void (*call_count_cb)(uint32_t requestType, uint32_t callCount);
typedef void (*text_cb)(const char *text);

/* The 16 flags, the request time-out and the 5 flags of the data service's log settings. */
static int reg_settings[22] = { 0, 1, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 30000, 0, 0, 0, 0, 0 };
static uint32_t observers[64];
static int observer_count;
static uint32_t next_observer = 1;

static const char *connection_types[] = { "Unknown", "Accounts", "DriveNotifications", "DebugEvents", "NetDiagTool" };

EXPORT void AdminSilenceUi(void) { }
EXPORT int FlushDns(void) { return 1; }
EXPORT void SetAppType(int connectionType) { app_type = connectionType; }
EXPORT void RegisterDebugEventsCallback(void *callback, void *lostCallback, void *hashCallback) { }
EXPORT int RegisterDebugEventsHost(const char *host) { return served(host); }

EXPORT int AdminRegisterBackupRestoreNotifications(void *callback, uint32_t *observerId)
{
    if (observer_count == 64)
    {
        return R_UNSUPPORTED;
    }
    *observerId = observers[observer_count++] = next_observer++;
    return R_SUCCESS;
}

EXPORT int AdminUnregisterBackupRestoreNotifications(uint32_t observerId)
{
    for (int i = 0; i < observer_count; i++)
    {
        if (observers[i] == observerId)
        {
            observers[i] = observers[--observer_count];
            return R_SUCCESS;
        }
    }
    return R_NOT_FOUND;
}

EXPORT int GetDataServiceRegSettings(reg_settings_cb callback)
{
    int *r = reg_settings;
    callback(r[0], r[1], r[2], r[3], r[4], r[5], r[6], r[7], r[8], r[9], r[10], r[11], r[12], r[13], r[14], r[15], r[16],
             r[17], r[18], r[19], r[20], r[21]);
    return R_SUCCESS;
}

EXPORT int SetDataServiceRegSettings(int a0, int a1, int a2, int a3, int a4, int a5, int a6, int a7, int a8, int a9, int a10,
                                     int a11, int a12, int a13, int a14, int a15, int timeoutMs, int a17, int a18, int a19,
                                     int a20, int a21)
{
    int in[22] = { a0, a1, a2, a3, a4, a5, a6, a7, a8, a9, a10, a11, a12, a13, a14, a15, timeoutMs, a17, a18, a19, a20, a21 };
    memcpy(reg_settings, in, sizeof in);
    return R_SUCCESS;
}

static int copy_file(const char *from, const char *to)
{
    FILE *in = fopen(from, "rb");
    if (!in)
    {
        return R_NOT_FOUND;
    }
    FILE *out = fopen(to, "wb");
    if (!out)
    {
        fclose(in);
        return R_NOT_FOUND;
    }
    char buffer[8192];
    size_t n;
    while ((n = fread(buffer, 1, sizeof buffer, in)) > 0)
    {
        fwrite(buffer, 1, n, out);
    }
    fclose(in);
    fclose(out);
    return R_SUCCESS;
}

static void server_file(char *path, size_t size, const char *name)
{
    const char *folder = getenv("SG50_SERVER_FOLDER");
    snprintf(path, size, "%s/%s", folder && *folder ? folder : ".", name ? name : "");
}

EXPORT int DownloadServerFile(const char *serverPath, const char *localPath)
{
    request_counts[Q_DOWNLOAD]++;
    char path[1024];
    server_file(path, sizeof path, serverPath);
    return copy_file(path, localPath);
}

EXPORT int UploadServerFile(const char *localPath, const char *serverPath)
{
    request_counts[Q_UPLOAD]++;
    char path[1024];
    server_file(path, sizeof path, serverPath);
    return copy_file(localPath, path);
}

EXPORT int GetServerThreadStatus(thread_cb callback)
{
    DIR *tasks = opendir("/proc/self/task");
    if (!tasks)
    {
        return R_UNSUPPORTED;
    }
    struct dirent *task;
    while ((task = readdir(tasks)))
    {
        if (task->d_name[0] == '.')
        {
            continue;
        }
        char path[300], name[TEXT] = "";
        snprintf(path, sizeof path, "/proc/self/task/%s/comm", task->d_name);
        FILE *f = fopen(path, "r");
        if (f)
        {
            if (fgets(name, sizeof name, f))
            {
                name[strcspn(name, "\n")] = 0;
            }
            fclose(f);
        }
        callback((uint32_t)atoi(task->d_name), name, 1, 0);
    }
    closedir(tasks);
    return R_SUCCESS;
}

EXPORT int GetDataServiceConnections(connection_cb callback)
{
    if (admin_connected)
    {
        callback((uint32_t)admin_connection_id, served_host(), (uint32_t)(time(NULL) - admin_since), admin_app, "",
                 connection_types[app_type >= 0 && app_type < 5 ? app_type : 0]);
    }
    return R_SUCCESS;
}

EXPORT int GetCompaniesExList(company_ex_cb callback)
{
    pthread_mutex_lock(&lock);
    for (int i = 0; i < row_count; i++)
    {
        const row_t *c = &rows[i];
        if (c->kind == K_COMPANY)
        {
            callback((int)c->id, c->path, !c->backup_enabled, c->name, 0, 0, "", 0, 0, "", "", "", "", 0, 0, 0,
                     atoi(c->version), 0, 0, 0, 0, "");
        }
    }
    pthread_mutex_unlock(&lock);
    return R_SUCCESS;
}

EXPORT int QueryFileSessions(session_cb callback)
{
    pthread_mutex_lock(&lock);
    for (int i = 0; i < row_count; i++)
    {
        const row_t *c = rows[i].kind == K_USER ? company_of(&rows[i]) : NULL;
        if (c)
        {
            callback((int)rows[i].id, rows[i].client, c->path, 1);
        }
    }
    pthread_mutex_unlock(&lock);
    return R_SUCCESS;
}

EXPORT int GetMemoryUsage(memory_cb callback)
{
    FILE *f = fopen("/proc/self/status", "r");
    if (!f)
    {
        return R_UNSUPPORTED;
    }
    char line[256];
    unsigned long rss = 0, anon = 0;
    while (fgets(line, sizeof line, f))
    {
        sscanf(line, "VmRSS: %lu", &rss);
        sscanf(line, "RssAnon: %lu", &anon);
    }
    fclose(f);
    callback((uint32_t)(rss * 1024), (uint32_t)(anon * 1024));
    return R_SUCCESS;
}

EXPORT int GetServiceCallCount(call_count_cb callback)
{
    for (uint32_t i = 0; i < Q_REQUESTS; i++)
    {
        callback(i, request_counts[i]);
    }
    return R_SUCCESS;
}

EXPORT int GetRequestName(text_cb callback, uint32_t requestType)
{
    if (requestType >= Q_REQUESTS)
    {
        return 0;
    }
    callback(request_names[requestType]);
    return 1;
}

EXPORT int QueryDataServiceInfo(text_cb callback)
{
    char info[512];
    long up = (long)(time(NULL) - started);
    snprintf(info, sizeof info, "Data service 22.0 on %s, up %ld:%02ld:%02ld", served_host(), up / 3600, up / 60 % 60, up % 60);
    callback(info);
    return 1;
}

EXPORT int AuthenticateCredentials(int authScheme, const char *user, const char *password, const char *domain)
{
    request_counts[Q_AUTHENTICATE]++;
    load_data();
    if (*account_user && user && password && strcmp(user, account_user) == 0 && strcmp(password, account_password) == 0)
    {
        return R_SUCCESS;
    }
    return R_ACCESS_DENIED;
}

EXPORT int QueryCrashDumps(text_cb callback)
{
    const char *folder = getenv("SG50_DUMP_FOLDER");
    DIR *dir = folder ? opendir(folder) : NULL;
    if (!dir)
    {
        return R_NOT_FOUND;
    }
    struct dirent *entry;
    while ((entry = readdir(dir)))
    {
        if (entry->d_name[0] != '.')
        {
            callback(entry->d_name);
        }
    }
    closedir(dir);
    return R_SUCCESS;
}

EXPORT void RegisterDiscoveryCallback(discovery_cb callback)
{
    on_discovery = callback;
    announce();
}

EXPORT void UnregisterDiscoveryCallback(void)
{
    on_discovery = NULL;
}
