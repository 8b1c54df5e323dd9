/* Stand-in for the scanner's native driver library (entry DeviceEvent), for tests and local runs.
   It speaks the XML task protocol of OsXmlTask and keeps the state a caller expects a driver to keep.
   Env: DEVICE_STUB_MODEL, DEVICE_STUB_SERIAL (set but empty: no device found), DEVICE_STUB_BUSY=1,
   DEVICE_STUB_STATE=notconfigured|uninstall|notowner, DEVICE_STUB_EVENTFILE (polled for events). */
#define _GNU_SOURCE
#include <ctype.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

typedef int (*cb_t)(const char *xml, void *user);
enum { OK, FAIL, BUSY, NOIMG, BADV, NOTCONF, NOTOWN, UNINST, CANCEL };
static const char *stname[] = { "success", "fail", "busy", "noimageready", "badvalue",
	"notconfigured", "notowner", "uninstall", "cancel" };

typedef struct node { char *name, *val; size_t vlen, vcap; const char *attr, *attrend; struct node *kid, *next; } node;
typedef struct { char *p; size_t n, cap; } buf;

static pthread_mutex_t mx = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP, cbmx = PTHREAD_MUTEX_INITIALIZER;
static cb_t cb;
static void *cbuser;
static pthread_t thr;
static volatile int running;
static char evpath[512];

static int opens, paired, session, configuring, scanning, imgidx, imgtotal;
static char monitor[16], simmodel[128], lastfile[600];
static long nextid;

static struct { const char *id, *def, *ok; char v[256]; } S[] = {
	{ "papersource", "automatic", "|automatic|adf|flatbed|" },
	{ "imageformat", "rgb_24", "|bw_1|gray_8|rgb_24|" },
	{ "compressionmode", "none", "|none|jpeg|" },
	{ "sheetcount", "1", "#1 100" },
	{ "resolution", "100", "#50 600" },
	{ "windowwidth", "850", "#16 5100" },
	{ "windowheight", "1100", "#16 6600" },
	{ "windowtag", "frontcolor_00", "" },
	{ "windowenabledlist", "frontcolor_00", "," },
};
#define NS (int)(sizeof S / sizeof *S)

static void out(buf *b, const char *fmt, ...)
{
	va_list ap;
	if (!b->p) b->p = malloc(b->cap = 256);
	for (;;) {
		va_start(ap, fmt);
		int k = vsnprintf(b->p + b->n, b->cap - b->n, fmt, ap);
		va_end(ap);
		if ((size_t)k < b->cap - b->n) { b->n += k; return; }
		b->p = realloc(b->p, b->cap = (b->cap + k) * 2);
	}
}

static const char ech[] = "<>&\"'", *ent[] = { "lt;", "gt;", "amp;", "quot;", "apos;" };

static void esc(buf *b, const char *s)
{
	for (const char *q; *s; s++)
		if ((q = strchr(ech, *s))) out(b, "&%s", ent[q - ech]);
		else out(b, "%c", *s);
}

static void el(buf *b, const char *name, const char *v) { out(b, "<%s>", name); esc(b, v); out(b, "</%s>", name); }

/* ---- task parsing ---- */
static const char *P;
static int bad;

static void addc(node *n, int c)
{
	if (n->vlen + 2 > n->vcap) n->val = realloc(n->val, n->vcap = n->vcap * 2 + 32);
	n->val[n->vlen++] = (char)c;
	n->val[n->vlen] = 0;
}

static void entity(node *n)
{
	P++;
	for (int i = 0; i < 5; i++)
		if (!strncmp(P, ent[i], strlen(ent[i]))) { addc(n, ech[i]); P += strlen(ent[i]); return; }
	addc(n, '&');
}

static node *parse(void)
{
	const char *s = ++P;
	while (*P && !strchr(" \t\r\n/>", *P)) P++;
	node *n = calloc(1, sizeof *n);
	n->name = strndup(s, P - s);
	addc(n, 0); n->vlen = 0;
	if (P == s) { bad = 1; return n; }
	n->attr = P;
	while (*P && *P != '>' && !(*P == '/' && P[1] == '>'))
		if (*P == '\'' || *P == '"') { char q = *P++; while (*P && *P != q) P++; if (*P) P++; }
		else P++;
	n->attrend = P;
	if (!*P) { bad = 1; return n; }
	if (*P == '/') { P += 2; return n; }
	P++;
	for (node **tail = &n->kid;;) {
		const char *e;
		if (!*P) { bad = 1; return n; }
		if (!strncmp(P, "<![CDATA[", 9)) {
			if (!(e = strstr(P += 9, "]]>"))) { bad = 1; return n; }
			while (P < e) addc(n, *P++);
			P += 3;
		} else if (!strncmp(P, "</", 2)) {
			size_t l = strlen(n->name);
			P += 2;
			if (strncmp(P, n->name, l)) { bad = 1; return n; }
			for (P += l; isspace((unsigned char)*P); P++);
			if (*P++ != '>') bad = 1;
			return n;
		} else if (*P == '<') {
			*tail = parse();
			if (bad) return n;
			tail = &(*tail)->next;
		} else if (*P == '&') entity(n);
		else addc(n, *P++);
	}
}

static void nfree(node *n)
{
	while (n) {
		node *x = n->next;
		nfree(n->kid);
		free(n->name); free(n->val); free(n);
		n = x;
	}
}

static long attrl(node *n, const char *a, long d)
{
	size_t l = strlen(a);
	for (const char *s = n->attr; s < n->attrend; s++)
		if (isspace((unsigned char)s[-1]) && !strncmp(s, a, l) && s[l] == '=' && (s[l + 1] == '\'' || s[l + 1] == '"'))
			return strtol(s + l + 2, 0, 10);
	return d;
}

static node *kid(node *n, const char *name)
{
	for (n = n ? n->kid : 0; n && strcmp(n->name, name); n = n->next);
	return n;
}

static const char *kval(node *n, const char *name, const char *def) { node *k = kid(n, name); return k ? k->val : def; }

/* The element that holds a <function> child, as OsXmlTask.Argument.CreateCallback builds it. */
static node *findcb(node *n)
{
	for (node *k = n->kid; k; k = k->next) {
		node *r = !strcmp(k->name, "function") ? n : findcb(k);
		if (r) return r;
	}
	return 0;
}

/* ---- events ---- */
static int fire(const char *ev, int *res)
{
	buf b = { 0 };
	pthread_mutex_lock(&cbmx);
	cb_t f = cb;
	void *u = cbuser;
	pthread_mutex_unlock(&cbmx);
	if (f) {
		out(&b, "<callback>");
		el(&b, "event", ev);
		out(&b, "</callback>");
		*res = f(b.p, u);
	}
	free(b.p);
	return f != 0;
}

static void *poll_events(void *a)
{
	(void)a;
	while (running) {
		struct timespec ts = { 0, 200000000 };
		char ev[128] = "";
		nanosleep(&ts, 0);
		FILE *f = running && *monitor ? fopen(evpath, "r") : 0;
		if (!f) continue;
		if (!fgets(ev, sizeof ev, f)) ev[0] = 0;
		fclose(f);
		unlink(evpath);
		ev[strcspn(ev, " \t\r\n")] = 0;
		int r;
		fire(*ev ? ev : "filtersupdated", &r);
	}
	return 0;
}

static void stop_events(void) { if (running) { running = 0; pthread_join(thr, 0); } }

static void setcb(node *h)
{
	const char *fn = getenv("DEVICE_STUB_EVENTFILE");
	pthread_mutex_lock(&cbmx);
	cb = (cb_t)(size_t)strtoull(kval(h, "function", "0"), 0, 10);
	cbuser = (void *)(size_t)strtoll(kval(h, "userargument", "0"), 0, 10);
	pthread_mutex_unlock(&cbmx);
	if (cb && fn && *fn && !running) {
		snprintf(evpath, sizeof evpath, "%s", fn);
		running = 1;
		if (pthread_create(&thr, 0, poll_events, 0)) running = 0;
	}
}

__attribute__((destructor)) static void unload(void) { stop_events(); }

/* ---- device ---- */
static const char *env(const char *k, const char *d) { const char *v = getenv(k); return v ? v : d; }

static int state_is(const char *s) { return !strcmp(env("DEVICE_STUB_STATE", ""), s); }
static int busy(void) { return !strcmp(env("DEVICE_STUB_BUSY", ""), "1"); }
static int configured(void) { return paired || !state_is("notconfigured"); }
static const char *model(void) { return *simmodel ? simmodel : env("DEVICE_STUB_MODEL", "StubScan 100"); }
static const char *serial(void) { return env("DEVICE_STUB_SERIAL", "STUB00000001"); }

static int setting(const char *id)
{
	int i = NS;
	while (i-- && strcmp(S[i].id, id));
	return i;
}

static int ival(const char *id) { return atoi(S[setting(id)].v); }

static void defaults(void) { for (int i = 0; i < NS; i++) snprintf(S[i].v, sizeof S[i].v, "%s", S[i].def); }
static void drop_image(void) { if (*lastfile) unlink(lastfile); *lastfile = 0; }
static void endscan(void) { scanning = 0; drop_image(); }

static void be32(unsigned char *p, uint32_t v) { p[0] = v >> 24; p[1] = v >> 16; p[2] = v >> 8; p[3] = v; }

static uint32_t crc(uint32_t c, const unsigned char *p, size_t n)
{
	for (c = ~c; n--;) {
		c ^= *p++;
		for (int k = 0; k < 8; k++) c = c >> 1 ^ (0xEDB88320 & -(c & 1));
	}
	return ~c;
}

static void chunk(FILE *f, const char *t, const unsigned char *d, size_t n)
{
	unsigned char h[8];
	be32(h, n);
	memcpy(h + 4, t, 4);
	fwrite(h, 1, 8, f);
	fwrite(d, 1, n, f);
	be32(h, crc(crc(0, h + 4, 4), d, n));
	fwrite(h, 1, 4, f);
}

/* An RGB PNG (stored deflate, with its dpi, which libgdiplus reads from PNG but not from BMP):
   a front page is tinted blue, a rear page red, with diagonal bands shifted by sheet. */
static long png(const char *path, int w, int h, int dpi, int rear, int sheet, int gray)
{
	size_t row = 1 + 3 * (size_t)w, n = row * h, z = 2;
	unsigned char *raw = malloc(n), *zb = malloc(n + n / 65535 * 5 + 11), hd[13] = { 0 };
	uint32_t a = 1, b = 0;
	for (int y = 0; y < h; y++) {
		raw[y * row] = 0;
		for (int x = 0; x < w; x++) {
			int edge = x < 4 || y < 4 || x >= w - 4 || y >= h - 4;
			int t = edge ? 0 : 255 - ((x + y) / 24 + sheet) % 2 * 90;
			unsigned char *p = raw + y * row + 1 + x * 3;
			p[0] = rear && !edge ? 255 : t;
			p[1] = t;
			p[2] = rear || edge ? t : 255;
			if (gray) p[0] = p[1] = p[2] = (p[0] + p[1] + p[2]) / 3;
		}
	}
	zb[0] = 0x78; zb[1] = 1;
	for (size_t i = 0; i < n; i += 65535) {
		size_t l = n - i < 65535 ? n - i : 65535;
		zb[z++] = i + l == n; zb[z++] = l; zb[z++] = l >> 8; zb[z++] = ~l; zb[z++] = ~l >> 8;
		memcpy(zb + z, raw + i, l);
		z += l;
	}
	for (size_t i = 0; i < n; i++) { a = (a + raw[i]) % 65521; b = (b + a) % 65521; }
	be32(zb + z, b << 16 | a);
	FILE *f = fopen(path, "wb");
	long size = -1;
	if (f) {
		fwrite("\x89PNG\r\n\x1a\n", 1, 8, f);
		be32(hd, w); be32(hd + 4, h); hd[8] = 8; hd[9] = 2;
		chunk(f, "IHDR", hd, 13);
		be32(hd, dpi * 3937 / 100); be32(hd + 4, dpi * 3937 / 100); hd[8] = 1;
		chunk(f, "pHYs", hd, 9);
		chunk(f, "IDAT", zb, z + 4);
		chunk(f, "IEND", hd, 0);
		size = ferror(f) ? -1 : ftell(f);
		if (fclose(f)) size = -1;
	}
	free(raw); free(zb);
	return size;
}

/* The n-th entry of the comma separated window list, or the count of entries when n < 0. */
static int window(int n, char *tag, size_t len)
{
	const char *s = S[setting("windowenabledlist")].v;
	int i = 0;
	for (; *s; i++) {
		size_t l = strcspn(s, ",");
		if (i == n) snprintf(tag, len, "%.*s", (int)l, s);
		s += l + (s[l] == ',');
	}
	return i;
}

static int cmd_set(node *c)
{
	const char *id = kval(c, "id", ""), *v = kval(c, "valuecurrent", 0);
	int i = setting(id);
	char lst[256] = "";
	if (i < 0) return BADV;
	if (scanning) return BUSY;
	if (*S[i].ok == ',') {
		node *l = kid(c, "list");
		for (node *k = l ? l->kid : 0; k; k = k->next) {
			if (strncmp(k->val, "front", 5) && strncmp(k->val, "rear", 4)) return BADV;
			snprintf(lst + strlen(lst), sizeof lst - strlen(lst), "%s%s", *lst ? "," : "", k->val);
		}
		v = lst;
	}
	if (!v || !*v || strchr(v, '|') || (strchr(v, ',') && *S[i].ok != ',')) return BADV;
	if (*S[i].ok == '|') {
		char pat[270];
		snprintf(pat, sizeof pat, "|%s|", v);
		if (!strstr(S[i].ok, pat)) return BADV;
	} else if (*S[i].ok == '#') {
		int lo, hi;
		char *end;
		long n = strtol(v, &end, 10);
		sscanf(S[i].ok + 1, "%d %d", &lo, &hi);
		if (*end || n < lo || n > hi) return BADV;
	}
	snprintf(S[i].v, sizeof S[i].v, "%s", v);
	return OK;
}

static int cmd_get(node *c, buf *b)
{
	const char *id = kval(c, "id", "");
	int i = setting(id);
	if (!strcmp(id, "serialnumber") || !strcmp(id, "model")) {
		out(b, "<reportstring>");
		el(b, "id", id);
		el(b, "valuecurrent", *id == 's' ? serial() : model());
		out(b, "</reportstring>");
		return OK;
	}
	if (i < 0) return BADV;
	const char *k = *S[i].ok == '|' ? "reportenum" : *S[i].ok == '#' ? "reportint" : *S[i].ok == ',' ? "reportlist" : "reportstring";
	out(b, "<%s>", k);
	el(b, "id", id);
	if (*S[i].ok == ',') {
		char tag[256];
		out(b, "<list>");
		for (int n = 0, t = window(-1, 0, 0); n < t; n++) { window(n, tag, sizeof tag); el(b, "value", tag); }
		out(b, "</list>");
	} else el(b, "valuecurrent", S[i].v);
	out(b, "</%s>", k);
	return OK;
}

static int cmd_getoutput(buf *b)
{
	char tag[256] = "", path[600];
	int w = ival("windowwidth"), h = ival("windowheight"), dpi = ival("resolution"), nt = window(-1, 0, 0);
	if (!scanning || imgidx >= imgtotal || !nt) return FAIL;
	window(imgidx % nt, tag, sizeof tag);
	int sheet = imgidx / nt + 1, rear = !strncmp(tag, "rear", 4);
	snprintf(path, sizeof path, "%s/devicestub-%d-%d-%s.png", env("TMPDIR", "/tmp"), (int)getpid(), imgidx, tag);
	drop_image();
	long size = png(path, w, h, dpi, rear, sheet, strcmp(S[setting("imageformat")].v, "rgb_24"));
	if (size < 0) { unlink(path); return FAIL; }
	snprintf(lastfile, sizeof lastfile, "%s", path);
	imgidx++;
	out(b, "<reportimage>");
	el(b, "windowtag", tag);
	out(b, "<sheetnumber>%d</sheetnumber><imagefilename><![CDATA[%s]]></imagefilename><imagesize>%ld</imagesize>"
	    "<width>%d</width><height>%d</height><resolution>%d</resolution>", sheet, path, size, w, h, dpi);
	el(b, "side", rear ? "rear" : "front");
	out(b, "</reportimage>");
	return OK;
}

static int command(node *c, buf *b)
{
	const char *n = c->name;
	int r;
	if (!strcmp(n, "interfaceopen")) {
		node *sim = kid(c, "simulate");
		if (busy()) return BUSY;
		if (state_is("uninstall")) return UNINST;
		snprintf(simmodel, sizeof simmodel, "%s", sim && !strcmp(kval(sim, "simulation", ""), "true") ? kval(sim, "simmodel", "") : "");
		opens++;
		return configured() ? OK : NOTCONF;
	}
	if (!strcmp(n, "interfaceclose")) {
		if (!opens) return FAIL;
		if (--opens) return OK;
		session = configuring = 0;
		*monitor = 0;
		endscan();
		pthread_mutex_lock(&cbmx);
		cb = 0;
		pthread_mutex_unlock(&cbmx);
		stop_events();
		return OK;
	}
	if (!strcmp(n, "monitorbegin") || !strcmp(n, "registerbegin")) {
		if (!opens || *monitor || (!cb && !findcb(c))) return FAIL;
		snprintf(monitor, sizeof monitor, "%.*s", (int)strlen(n) - 5, n);
		return OK;
	}
	if (!strcmp(n, "monitorend") || !strcmp(n, "registerend"))
		return !*monitor || strncmp(n, monitor, strlen(n) - 3) ? FAIL : (*monitor = 0, OK);
	if (!strcmp(n, "userchanged")) {
		const char *li = kval(c, "loggedin", "");
		if (!opens) return FAIL;
		if (strcmp(li, "true") && strcmp(li, "false")) return BADV;
		return configured() ? OK : NOTCONF;
	}
	if (!strcmp(n, "raiseevent"))
		return fire(*c->val ? c->val : "filtersupdated", &r) ? (out(b, "<raiseevent><result>%d</result></raiseevent>", r), OK) : FAIL;
	if (!strcmp(n, "configurebegin")) return !opens || configuring ? FAIL : (configuring = 1, OK);
	if (!strcmp(n, "configureend")) return !configuring ? FAIL : (configuring = 0, OK);
	if (!strcmp(n, "configureset")) {
		node *p = kid(c, "pairingid");
		if (!configuring) return FAIL;
		if (busy()) return BUSY;
		if (!p) return BADV;
		if (*p->val && state_is("notowner")) return NOTOWN;
		paired = 1;
		out(b, "<devicelist>");
		if (*serial()) {
			const char *wire = *p->val ? "wifi" : "usb";
			out(b, "<device>");
			el(b, "model", model());
			out(b, "<%s>", wire);
			el(b, "serialnumber", serial());
			if (*p->val) el(b, "pairingid", p->val);
			out(b, "</%s></device>", wire);
		}
		out(b, "</devicelist>");
		return OK;
	}
	if (!strcmp(n, "sessionbegin")) {
		if (!opens || session) return FAIL;
		session = 1;
		defaults();
		out(b, "<reportinquiry><string><id>model</id>");
		el(b, "value", model());
		out(b, "</string><string><id>serialnumber</id>");
		el(b, "value", serial());
		out(b, "</string></reportinquiry>");
		return OK;
	}
	if (findcb(c)) return OK;
	if (strcmp(n, "sessionend") && strcmp(n, "get") && strcmp(n, "set") && strcmp(n, "reset") &&
	    strcmp(n, "scanbegin") && strcmp(n, "scanend") && strcmp(n, "getoutput"))
		return BADV;
	if (!strcmp(n, "scanbegin") && busy()) return BUSY;
	if (!session) return FAIL;
	if (!strcmp(n, "sessionend")) { endscan(); session = 0; return OK; }
	if (!strcmp(n, "get")) return cmd_get(c, b);
	if (!strcmp(n, "set")) return cmd_set(c);
	if (!strcmp(n, "reset")) { endscan(); defaults(); return OK; }
	if (!strcmp(n, "getoutput")) return cmd_getoutput(b);
	if (!strcmp(n, "scanend")) return !scanning ? FAIL : (endscan(), OK);
	if (scanning) return FAIL;
	scanning = 1;
	imgidx = 0;
	imgtotal = ival("sheetcount") * window(-1, 0, 0);
	return OK;
}

const char *DeviceEvent(const char *task)
{
	static __thread char *last;
	buf body = { 0 };
	node *root = 0;
	long id = 0;
	int st = FAIL;
	char tail[128];

	pthread_mutex_lock(&mx);
	out(&body, "%s", "");
	P = task ? task : "";
	bad = 0;
	while (isspace((unsigned char)*P)) P++;
	if (*P == '<') root = parse();
	if (root && !bad && !strcmp(root->name, "task")) {
		id = attrl(root, "taskid", 0);
		long bytes = attrl(root, "bytes", -1);
		if (bytes >= 0 && bytes != (long)strlen(task)) st = BADV;
		else {
			st = root->kid ? OK : BADV;
			for (node *c = root->kid; c && st == OK; c = c->next) {
				st = command(c, &body);
				node *h = findcb(c);
				if (h && (st == OK || st == NOTCONF) && strcmp(c->name, "interfaceclose")) setcb(h);
			}
		}
	}
	nfree(root);
	int tl = snprintf(tail, sizeof tail, "' taskid='%ld' replyid='%ld' status='%s'>", ++nextid, id, stname[st]);
	size_t total = 13 + 20 + tl + body.n + 7;
	free(last);
	last = malloc(total + 1);
	snprintf(last, total + 1, "<task bytes='%020zu%s%s</task>", total, tail, body.p);
	free(body.p);
	pthread_mutex_unlock(&mx);
	return last;
}
