/*
 * Stand-in for the native dial-up helper cndialup2.dll and for the system's dial-up service
 * behind it, neither of which can be had on this machine. The helper's own work (the phonebook,
 * the lists, the queue of dialing states, the statistics) is done for real; the dial-up service,
 * its devices and remote servers are stood in for here: devices come from a setting, and a link
 * runs over this machine's loopback interface, going through its states on a timer.
 *
 * Settings, read when used: CNDIALUP_PHONEBOOK (the phonebook file, default rasphone.pbk),
 * CNDIALUP_DEVICES (type,name,bps items split by ';'), CNDIALUP_DEFAULT_ENTRY.
 * This is the trial build: 30 minutes after its first call in a process, every export whose
 * answer the wrapper checks for TRIAL_ERR returns it.
 *
 * Build: gcc -shared -fPIC -o cndialup2.dll cndialup2.c -lpthread
 */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#define DELIM "!+@%*&#(*&$%_+"
#define TRIAL_ERR (-100)
#define TRIAL_MS (30 * 60 * 1000.0)
#define ERR_NO_LINE 602
#define ERR_DEVICE 608
#define ERR_PHONEBOOK 621
#define ERR_NO_ENTRY 623
#define ERR_AUTH 691
#define NULL_STATE 0xFFFF
#define NO_VALUE 0xFFFFFFFFu
#define MAX_KEYS 48
#define MAX_DEVICES 32
#define MAX_LINKS 64
#define STEP_MS 200
#define TEXT_SIZE 200

/* ---- calls: one lock for all state, and the trial's clock ---- */

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static double first_call = -1;

static double now_ms(void)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	return t.tv_sec * 1000.0 + t.tv_nsec / 1e6;
}

static int begin_call(void)
{
	pthread_mutex_lock(&lock);
	if (first_call < 0)
		first_call = now_ms();
	return 0;
}

static void end_call(int *unused)
{
	(void)unused;
	pthread_mutex_unlock(&lock);
}

/* Holds the lock until the end of the enclosing block, and notes the process's first call. */
#define BEGIN int call_ __attribute__((cleanup(end_call))) = begin_call()

static int expired(void)
{
	return now_ms() - first_call >= TRIAL_MS;
}

static void put(char *buf, int size, const char *text)
{
	if (buf && size > 0)
		snprintf(buf, size, "%s", text);
}

/* Appends an item to a DELIM-joined list in buf, never past size. */
static void add(char *buf, int size, const char *item)
{
	size_t len = strlen(buf);
	snprintf(buf + len, size - len, "%s%s", len ? DELIM : "", item);
}

/* ---- the phonebook: [entry name] sections of key=value lines ---- */

typedef struct {
	char *name;
	int n;
	char *key[MAX_KEYS];
	char *val[MAX_KEYS];
} Entry;

typedef struct {
	int n;
	Entry *e;
} Book;

static const char *book_path(void)
{
	const char *path = getenv("CNDIALUP_PHONEBOOK");
	return path && *path ? path : "rasphone.pbk";
}

static const char *get(Entry *e, const char *key)
{
	for (int i = 0; i < e->n; i++)
		if (!strcmp(e->key[i], key))
			return e->val[i];
	return "";
}

static unsigned long num(Entry *e, const char *key)
{
	return strtoul(get(e, key), NULL, 10);
}

/* A null value leaves the field as it is. */
static void set(Entry *e, const char *key, const char *val)
{
	if (!val)
		return;
	for (int i = 0; i < e->n; i++)
		if (!strcmp(e->key[i], key)) {
			free(e->val[i]);
			e->val[i] = strdup(val);
			return;
		}
	if (e->n < MAX_KEYS) {
		e->key[e->n] = strdup(key);
		e->val[e->n++] = strdup(val);
	}
}

static void set_num(Entry *e, const char *key, unsigned long val)
{
	char text[32];
	snprintf(text, sizeof text, "%lu", val);
	set(e, key, text);
}

static Entry *add_entry(Book *b, const char *name)
{
	b->e = realloc(b->e, (b->n + 1) * sizeof(Entry));
	memset(&b->e[b->n], 0, sizeof(Entry));
	b->e[b->n].name = strdup(name);
	return &b->e[b->n++];
}

static void free_entry(Entry *e)
{
	for (int i = 0; i < e->n; i++) {
		free(e->key[i]);
		free(e->val[i]);
	}
	free(e->name);
}

static void free_book(Book *b)
{
	for (int i = 0; i < b->n; i++)
		free_entry(&b->e[i]);
	free(b->e);
}

/* 0 when the phonebook can't be read; a missing file is an empty phonebook. */
static int load(Book *b)
{
	char *line = NULL, *end;
	size_t cap = 0;
	FILE *f = fopen(book_path(), "r");
	b->n = 0;
	b->e = NULL;
	if (!f)
		return errno == ENOENT;
	while (getline(&line, &cap, f) != -1) {
		line[strcspn(line, "\r\n")] = 0;
		if (line[0] == '[' && (end = strrchr(line, ']'))) {
			*end = 0;
			add_entry(b, line + 1);
		} else if (b->n && (end = strchr(line, '='))) {
			*end = 0;
			set(&b->e[b->n - 1], line, end + 1);
		}
	}
	free(line);
	int ok = !ferror(f);
	fclose(f);
	if (!ok)
		free_book(b);
	return ok;
}

/* Writes the phonebook and frees it; 1 when written. */
static int save(Book *b)
{
	FILE *f = fopen(book_path(), "w");
	for (int i = 0; f && i < b->n; i++) {
		fprintf(f, "[%s]\n", b->e[i].name);
		for (int k = 0; k < b->e[i].n; k++)
			fprintf(f, "%s=%s\n", b->e[i].key[k], b->e[i].val[k]);
	}
	free_book(b);
	return f && fclose(f) == 0;
}

static Entry *find(Book *b, const char *name)
{
	for (int i = 0; name && i < b->n; i++)
		if (!strcmp(b->e[i].name, name))
			return &b->e[i];
	return NULL;
}

/* Loads the phonebook and finds the entry: 0, else ERR_PHONEBOOK or ERR_NO_ENTRY with nothing loaded. */
static int load_entry(Book *b, const char *name, Entry **e)
{
	if (!load(b))
		return ERR_PHONEBOOK;
	*e = find(b, name);
	if (*e)
		return 0;
	free_book(b);
	return ERR_NO_ENTRY;
}

/* The entry, added or with its fields cleared but for the saved user, password and key. */
static Entry *fresh(Book *b, const char *name)
{
	Entry *e = find(b, name);
	if (!e)
		return add_entry(b, name);
	int kept = 0;
	for (int i = 0; i < e->n; i++) {
		if (!strcmp(e->key[i], "user") || !strcmp(e->key[i], "password") || !strcmp(e->key[i], "presharedKey")) {
			e->key[kept] = e->key[i];
			e->val[kept++] = e->val[i];
		} else {
			free(e->key[i]);
			free(e->val[i]);
		}
	}
	e->n = kept;
	return e;
}

/* ---- devices: CNDIALUP_DEVICES, type,name,bps items split by ';' ---- */

typedef struct {
	char type[64];
	char name[256];
	unsigned long bps;
} Device;

static int devices(Device *d)
{
	const char *s = getenv("CNDIALUP_DEVICES");
	int n = 0;
	while (s && *s && n < MAX_DEVICES) {
		char item[400], *c1, *c2;
		size_t len = strcspn(s, ";");
		snprintf(item, sizeof item, "%.*s", (int)len, s);
		c1 = strchr(item, ',');
		c2 = strrchr(item, ',');
		if (c1 && c2 > c1) {
			*c1 = *c2 = 0;
			snprintf(d[n].type, sizeof d[n].type, "%s", item);
			snprintf(d[n].name, sizeof d[n].name, "%s", c1 + 1);
			d[n++].bps = strtoul(c2 + 1, NULL, 10);
		}
		s += len + (s[len] == ';');
	}
	return n;
}

/* The device of that name (and type, unless type is null), or null. */
static Device *find_device(Device *d, int n, const char *name, const char *type)
{
	for (int i = 0; i < n; i++)
		if (!strcmp(d[i].name, name) && (!type || !strcasecmp(d[i].type, type)))
			return &d[i];
	return NULL;
}

static void device_names(char *buf, int bufSize, const char *type)
{
	Device d[MAX_DEVICES];
	int n = devices(d);
	put(buf, bufSize, "");
	for (int i = 0; i < n; i++)
		if (!type || !*type || !strcasecmp(d[i].type, type))
			add(buf, bufSize, d[i].name);
}

/* ---- entries ---- */

static const char *FLAGS[] = {"useCountryAndAreaCodes", "swCompression", "specificIPAddr",
	"specificNameServers", "remoteDefaultGateway", "previewUserPw", "previewPhoneNumber",
	"showDialingProgress", "showNotification", "customEncryption", "requirePAP", "requireCHAP",
	"requireMsCHAP2", "usePresharedKey"};
#define N_FLAGS 14
static const char *NUMBERS[] = {"countryID", "encryptionType", "vpnStrategy", "idleTimeout"};
static const char *ADDRESSES[] = {"ipAddress", "dns", "dnsAlt"};

int getEntriesNative(char *buf, int bufSize, int ntMajorVersion)
{
	BEGIN;
	Book b;
	(void)ntMajorVersion;
	put(buf, bufSize, "");
	if (!load(&b))
		return 0;
	for (int i = 0; i < b.n; i++)
		add(buf, bufSize, b.e[i].name);
	free_book(&b);
	return 1;
}

void getModemDeviceNamesNative(char *buf, int bufSize)
{
	BEGIN;
	device_names(buf, bufSize, "modem");
}

void getDeviceNamesNative(char *buf, int bufSize, const char *filterType)
{
	BEGIN;
	device_names(buf, bufSize, filterType);
}

void getDefaultEntryNative(char *str, int strSize)
{
	BEGIN;
	Book b;
	const char *name = getenv("CNDIALUP_DEFAULT_ENTRY");
	if (!name || !*name) {
		put(str, strSize, "\\#no default entries#\\");
		return;
	}
	if (load(&b)) {
		put(str, strSize, find(&b, name) ? name : "\\#default entry not in phonebook#\\");
		free_book(&b);
	} else
		put(str, strSize, "\\#phonebook unreadable#\\");
}

int createModemEntryNative(const char *entry, const char *modem, const char *user, const char *password, const char *phone)
{
	BEGIN;
	Book b;
	if (expired())
		return TRIAL_ERR;
	if (!load(&b))
		return ERR_PHONEBOOK;
	Entry *e = fresh(&b, entry);
	set(e, "deviceName", modem ? modem : "");
	set(e, "deviceType", "modem");
	set(e, "localPhoneNumber", phone ? phone : "");
	set(e, "user", user);
	set(e, "password", password);
	return save(&b) ? 0 : ERR_PHONEBOOK;
}

int createEntryNative(const char *entry, const char *areaCode, const char *deviceName, const char *deviceType,
	const char *localPhoneNumber, uint8_t ipa, uint8_t ipb, uint8_t ipc, uint8_t ipd, uint8_t dna, uint8_t dnb,
	uint8_t dnc, uint8_t dnd, uint8_t dnAlta, uint8_t dnAltb, uint8_t dnAltc, uint8_t dnAltd, uint32_t countryID,
	int useCountryAndAreaCodes, int swCompression, int specificIPAddr, int specificNameServers,
	int remoteDefaultGateWay, int previewUserPw, int previewPhoneNumber, int showDialingProgress,
	int showNotification, int customEncryption, int requirePAP, int requireCHAP, int requireMsCHAP2,
	int usePresharedKey, uint32_t encryptionType, const char *presharedKey, uint32_t vpnStrategy,
	uint32_t idleTimeout, const char *user, const char *password, const char *subEntries, int subEntriesSize)
{
	BEGIN;
	Book b;
	int flags[N_FLAGS] = {useCountryAndAreaCodes, swCompression, specificIPAddr, specificNameServers,
		remoteDefaultGateWay, previewUserPw, previewPhoneNumber, showDialingProgress, showNotification,
		customEncryption, requirePAP, requireCHAP, requireMsCHAP2, usePresharedKey};
	uint32_t numbers[4] = {countryID, encryptionType, vpnStrategy, idleTimeout};
	uint8_t addresses[3][4] = {{ipa, ipb, ipc, ipd}, {dna, dnb, dnc, dnd}, {dnAlta, dnAltb, dnAltc, dnAltd}};
	char text[32];
	(void)subEntriesSize;
	if (expired())
		return TRIAL_ERR;
	if (!load(&b))
		return ERR_PHONEBOOK;
	Entry *e = fresh(&b, entry);
	set(e, "areaCode", areaCode ? areaCode : "");
	set(e, "deviceName", deviceName ? deviceName : "");
	set(e, "deviceType", deviceType ? deviceType : "");
	set(e, "localPhoneNumber", localPhoneNumber ? localPhoneNumber : "");
	for (int i = 0; i < 3; i++) {
		snprintf(text, sizeof text, "%u.%u.%u.%u", addresses[i][0], addresses[i][1], addresses[i][2], addresses[i][3]);
		set(e, ADDRESSES[i], text);
	}
	for (int i = 0; i < N_FLAGS; i++)
		set_num(e, FLAGS[i], (unsigned)flags[i]);
	for (int i = 0; i < 4; i++)
		set_num(e, NUMBERS[i], numbers[i]);
	set(e, "subEntries", subEntries ? subEntries : "");
	set(e, "presharedKey", presharedKey);
	set(e, "user", user);
	set(e, "password", password);
	return save(&b) ? 0 : ERR_PHONEBOOK;
}

int getEntryPropertiesNative(const char *entry, char *areaCode, char *deviceName, char *deviceType,
	char *localPhoneNumber, uint8_t *ipa, uint8_t *ipb, uint8_t *ipc, uint8_t *ipd, uint8_t *dna, uint8_t *dnb,
	uint8_t *dnc, uint8_t *dnd, uint8_t *dnAlta, uint8_t *dnAltb, uint8_t *dnAltc, uint8_t *dnAltd,
	uint32_t *countryID, int *useCountryAndAreaCodes, int *swCompression, int *specificIPAddr,
	int *specificNameServers, int *remoteDefaultGateWay, int *previewUserPw, int *previewPhoneNumber,
	int *showDialingProgress, int *showNotification, int *customEncryption, int *requirePAP, int *requireCHAP,
	int *requireMsCHAP2, int *usePresharedKey, uint32_t *encryptionType, uint32_t *vpnStrategy,
	uint32_t *idleTimeout, char *subEntries, int subEntriesSize)
{
	BEGIN;
	Book b;
	int *flags[N_FLAGS] = {useCountryAndAreaCodes, swCompression, specificIPAddr, specificNameServers,
		remoteDefaultGateWay, previewUserPw, previewPhoneNumber, showDialingProgress, showNotification,
		customEncryption, requirePAP, requireCHAP, requireMsCHAP2, usePresharedKey};
	uint32_t *numbers[4] = {countryID, encryptionType, vpnStrategy, idleTimeout};
	uint8_t *addresses[3][4] = {{ipa, ipb, ipc, ipd}, {dna, dnb, dnc, dnd}, {dnAlta, dnAltb, dnAltc, dnAltd}};
	Entry *e;
	if (expired())
		return TRIAL_ERR;
	int ret = load_entry(&b, entry, &e);
	if (ret)
		return ret;
	put(areaCode, TEXT_SIZE, get(e, "areaCode"));
	put(deviceName, TEXT_SIZE, get(e, "deviceName"));
	put(deviceType, TEXT_SIZE, get(e, "deviceType"));
	put(localPhoneNumber, TEXT_SIZE, get(e, "localPhoneNumber"));
	for (int i = 0; i < 3; i++)
		sscanf(get(e, ADDRESSES[i]), "%hhu.%hhu.%hhu.%hhu", addresses[i][0], addresses[i][1], addresses[i][2], addresses[i][3]);
	for (int i = 0; i < N_FLAGS; i++)
		*flags[i] = (int)num(e, FLAGS[i]);
	for (int i = 0; i < 4; i++)
		*numbers[i] = (uint32_t)num(e, NUMBERS[i]);
	put(subEntries, subEntriesSize, get(e, "subEntries"));
	free_book(&b);
	return 0;
}

int renameEntryNative(const char *oldEntry, const char *newEntry)
{
	BEGIN;
	Book b;
	Entry *e;
	if (expired())
		return TRIAL_ERR;
	if (load_entry(&b, oldEntry, &e))
		return 0;
	if (find(&b, newEntry)) {
		free_book(&b);
		return 0;
	}
	free(e->name);
	e->name = strdup(newEntry);
	return save(&b);
}

int deleteEntryNative(const char *entry)
{
	BEGIN;
	Book b;
	Entry *e;
	if (expired())
		return TRIAL_ERR;
	if (load_entry(&b, entry, &e))
		return 0;
	free_entry(e);
	memmove(e, e + 1, (b.e + b.n - (e + 1)) * sizeof(Entry));
	b.n--;
	return save(&b);
}

/* ---- the dialogs, stood in for by prompts on the terminal ---- */

static int ask(const char *prompt, char *answer, int size)
{
	fputs(prompt, stdout);
	fflush(stdout);
	if (!fgets(answer, size, stdin))
		return 0;
	answer[strcspn(answer, "\r\n")] = 0;
	return 1;
}

int createEntryDialogNative(void)
{
	char name[256], device[256], phone[256];
	Device d[MAX_DEVICES];
	Book b;
	{
		BEGIN;
		if (expired())
			return TRIAL_ERR;
	}
	int n = devices(d);
	printf("New entry. Devices:");
	for (int i = 0; i < n; i++)
		printf(" [%s]", d[i].name);
	printf("\n");
	if (!ask("Entry name: ", name, sizeof name) || !*name || !ask("Device name: ", device, sizeof device)
		|| !ask("Phone number: ", phone, sizeof phone))
		return 0;
	BEGIN;
	if (!load(&b))
		return 0;
	Device *dev = find_device(d, n, device, NULL);
	Entry *e = fresh(&b, name);
	set(e, "deviceName", device);
	set(e, "deviceType", dev ? dev->type : "modem");
	set(e, "localPhoneNumber", phone);
	return save(&b);
}

int showEditEntryDialogNative(const char *entry)
{
	char prompt[600], phone[256];
	Book b;
	Entry *e;
	{
		BEGIN;
		if (expired())
			return TRIAL_ERR;
		if (load_entry(&b, entry, &e))
			return 0;
		snprintf(prompt, sizeof prompt, "Entry %s. Phone number [%s]: ", entry, get(e, "localPhoneNumber"));
		free_book(&b);
	}
	if (!ask(prompt, phone, sizeof phone))
		return 0;
	BEGIN;
	if (load_entry(&b, entry, &e))
		return 0;
	if (*phone)
		set(e, "localPhoneNumber", phone);
	return save(&b);
}

/* ---- links: a dial goes through these raw states, one due every STEP_MS from its start ---- */

static const uint32_t STATES[] = {0, 1, 2, 3, 4, 5, 14, 0x2000};
#define N_STATES 8
#define AT_CONNECT_DEVICE 2
#define AT_AUTHENTICATE 5

enum { DIALING, CONNECTED, ENDED };

typedef struct {
	int used, registered, popped, fail_at, connected;
	uint32_t h, fail_code, bps;
	double start;
	char *entry;
	char client_ip[64];
	unsigned long long tx0, rx0;
} Link;

static Link links[MAX_LINKS];
static uint32_t last_handle;

/* Bytes the loopback interface has sent and received. */
static void loopback(unsigned long long *tx, unsigned long long *rx)
{
	char line[512], *colon;
	FILE *f = fopen("/proc/net/dev", "r");
	*tx = *rx = 0;
	while (f && fgets(line, sizeof line, f)) {
		colon = strchr(line, ':');
		if (colon && (*colon = 0, !strcmp(line + strspn(line, " "), "lo")))
			sscanf(colon + 1, "%llu %*u %*u %*u %*u %*u %*u %*u %llu", rx, tx);
	}
	if (f)
		fclose(f);
}

/* How many of the link's states are due: up to the error's state when it fails. */
static int due(Link *l)
{
	int n = (int)((now_ms() - l->start) / STEP_MS);
	if (n > N_STATES)
		n = N_STATES;
	if (l->fail_at >= 0 && n > l->fail_at + 1)
		n = l->fail_at + 1;
	return n;
}

static int link_state(Link *l)
{
	int n = due(l);
	if (l->fail_at >= 0 && n > l->fail_at)
		return ENDED;
	if (n < N_STATES)
		return DIALING;
	if (!l->connected) {
		l->connected = 1;
		loopback(&l->tx0, &l->rx0);
	}
	return CONNECTED;
}

static void free_link(Link *l)
{
	free(l->entry);
	memset(l, 0, sizeof *l);
}

static Link *by_handle(uint32_t h)
{
	for (int i = 0; i < MAX_LINKS; i++)
		if (links[i].used && links[i].h == h)
			return &links[i];
	return NULL;
}

/* The entry's link that is still dialing or connected, or null. */
static Link *by_entry(const char *entry)
{
	for (int i = 0; entry && i < MAX_LINKS; i++)
		if (links[i].used && !strcmp(links[i].entry, entry) && link_state(&links[i]) != ENDED)
			return &links[i];
	return NULL;
}

static Link *connected(const char *entry)
{
	Link *l = by_entry(entry);
	return l && link_state(l) == CONNECTED ? l : NULL;
}

/* Starts a dial with the given user and password, or with the saved ones when given is 0. */
static int dial(const char *entry, uint32_t *hRasConn, uint64_t *rasDialParams, const char *user, const char *password, int given)
{
	Book b;
	Link *l = NULL;
	Device d[MAX_DEVICES];
	Entry *e;
	if (expired())
		return TRIAL_ERR;
	int ret = load_entry(&b, entry, &e);
	if (ret)
		return ret;
	for (int i = 0; i < MAX_LINKS && !l; i++)
		if (!links[i].used || (!links[i].registered && link_state(&links[i]) == ENDED))
			l = &links[i];
	if (!l) {
		free_book(&b);
		return ERR_NO_LINE;
	}
	free_link(l);
	l->used = 1;
	l->h = ++last_handle;
	l->entry = strdup(entry);
	l->start = now_ms();
	l->fail_at = -1;
	Device *dev = find_device(d, devices(d), get(e, "deviceName"), get(e, "deviceType"));
	if (!dev) {
		l->fail_at = AT_CONNECT_DEVICE;
		l->fail_code = ERR_DEVICE;
	} else if (given && *get(e, "user") && (strcmp(user ? user : "", get(e, "user")) || strcmp(password ? password : "", get(e, "password")))) {
		l->fail_at = AT_AUTHENTICATE;
		l->fail_code = ERR_AUTH;
	}
	l->bps = dev ? dev->bps : 0;
	if (num(e, "specificIPAddr"))
		snprintf(l->client_ip, sizeof l->client_ip, "%s", get(e, "ipAddress"));
	else
		snprintf(l->client_ip, sizeof l->client_ip, "127.0.0.%u", l->h + 1);
	free_book(&b);
	*hRasConn = l->h;
	/* The link keeps what the dial's user and password decided (its error), so its handle names them. */
	*rasDialParams = l->h;
	return 0;
}

int rasDialNative(const char *entry, uint32_t *hRasConn, uint64_t *rasDialParams)
{
	BEGIN;
	return dial(entry, hRasConn, rasDialParams, NULL, NULL, 0);
}

int rasDialUPNative(const char *entry, uint32_t *hRasConn, uint64_t *rasDialParams, const char *user, const char *password)
{
	BEGIN;
	return dial(entry, hRasConn, rasDialParams, user, password, 1);
}

void pushConnNative(uint32_t hRasConn, uint64_t *rasDialParams)
{
	BEGIN;
	Link *l = by_handle(hRasConn);
	(void)rasDialParams;
	if (l)
		l->registered = 1;
}

void popConnStateNative(uint32_t hRasConn, uint32_t *rascs, uint32_t *dwError)
{
	BEGIN;
	Link *l = by_handle(hRasConn);
	*rascs = NULL_STATE;
	*dwError = 0;
	if (!l || !l->registered)
		return;
	link_state(l);
	if (l->popped < due(l)) {
		*rascs = STATES[l->popped];
		*dwError = l->popped == l->fail_at ? l->fail_code : 0;
		l->popped++;
	}
}

void eraseConnectionNative(uint32_t hRasConn)
{
	BEGIN;
	Link *l = by_handle(hRasConn);
	if (!l)
		return;
	l->registered = 0;
	if (link_state(l) == ENDED)
		free_link(l);
}

static void conns(char *buf, int bufSize, int wanted)
{
	put(buf, bufSize, "");
	for (int i = 0; i < MAX_LINKS; i++)
		if (links[i].used && link_state(&links[i]) == wanted)
			add(buf, bufSize, links[i].entry);
}

void getDialingConnsNative(char *buf, int bufSize)
{
	BEGIN;
	conns(buf, bufSize, DIALING);
}

int getActiveConnsNative(char *buf, int bufSize)
{
	BEGIN;
	conns(buf, bufSize, CONNECTED);
	return 1;
}

int hangUpNative(const char *entry, int timeOut)
{
	BEGIN;
	(void)timeOut;
	if (expired())
		return TRIAL_ERR;
	Link *l = by_entry(entry);
	if (!l)
		return 0;
	free_link(l);
	return 1;
}

int isInternetConnectedNative(void)
{
	BEGIN;
	for (int i = 0; i < MAX_LINKS; i++)
		if (links[i].used && link_state(&links[i]) == CONNECTED)
			return 1;
	return 0;
}

int getDialingStateNative(int state)
{
	BEGIN;
	if (state >= 0 && state <= 23)
		return state;
	if (state >= 0x1000 && state <= 0x1003)
		return state - 0x1000 + 24;
	if (state == 0x2000 || state == 0x2001)
		return state - 0x2000 + 28;
	return -1;
}

/* ---- a connected link's details ---- */

void getServerPppIpNative(char *str, int strSize, const char *entry)
{
	BEGIN;
	put(str, strSize, connected(entry) ? "127.0.0.1" : "");
}

void getClientPppIpNative(char *str, int strSize, const char *entry)
{
	BEGIN;
	Link *l = connected(entry);
	put(str, strSize, l ? l->client_ip : "");
}

uint32_t getConnectionDurationNative(const char *entry)
{
	BEGIN;
	Link *l = connected(entry);
	return l ? (uint32_t)(now_ms() - l->start - N_STATES * STEP_MS) : NO_VALUE;
}

/* Bytes sent (or received) over the loopback since the entry's link connected. */
static uint32_t link_bytes(const char *entry, int sent)
{
	unsigned long long tx, rx;
	Link *l = connected(entry);
	loopback(&tx, &rx);
	return l ? (uint32_t)(sent ? tx - l->tx0 : rx - l->rx0) : NO_VALUE;
}

uint32_t getConnectionBytesTransmittedNative(const char *entry)
{
	BEGIN;
	return link_bytes(entry, 1);
}

uint32_t getConnectionBytesReceivedNative(const char *entry)
{
	BEGIN;
	return link_bytes(entry, 0);
}

uint32_t getConnectionSpeedNative(const char *entry)
{
	BEGIN;
	Link *l = connected(entry);
	return l ? l->bps : NO_VALUE;
}

void getErrorMessageNative(int error, char *str, int strSize)
{
	BEGIN;
	char text[64];
	switch (error) {
	case ERR_NO_LINE: put(str, strSize, "No line is free for another link."); break;
	case ERR_DEVICE: put(str, strSize, "The device of this entry is not on this machine."); break;
	case ERR_PHONEBOOK: put(str, strSize, "The phonebook could not be read or written."); break;
	case ERR_NO_ENTRY: put(str, strSize, "There is no such entry in the phonebook."); break;
	case ERR_AUTH: put(str, strSize, "Access denied: the user name or password is not valid."); break;
	default:
		snprintf(text, sizeof text, "Dial-up error %d.", error);
		put(str, strSize, text);
	}
}
