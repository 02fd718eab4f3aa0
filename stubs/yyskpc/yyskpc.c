/* Stand-in for yyskpc.dll, the tax device's command library (SetVerifyFlagX, OperateDiskF).
 *
 * A plain stand-in, not the device: it answers the business ids EVNOLIO sends, with outputs taken
 * from the request and from its own state file, whose path is the environment variable
 * YYSKPC_STATE. The file holds key=value lines, for example:
 *   nsrsbh, skpbh, kpjh, fplxdm, skpkl, keypwd, swjgdm, swjgmc, ptlx, ptxh, lxkzxx
 *   <fplxdm>.fpdm / .qshm / .fpfs / .syfs / .lgrq        the current volume of one kind
 *   <fplxdm>.lxkpsc / .lxzsljje / .dzkpxe                 offline limits of one kind
 *   fp.<fplxdm>.<fphm>=fpdm|kprq|fpzt|sczt|je|se          one issued invoice (sczt 0 = not uploaded)
 * The request arrives as GBK bytes; the reply is returned as NUL-terminated UTF-16LE.
 * Codes: 101 wrong device password, 102 wrong certificate password, 2xx business refusals.
 */
#include <iconv.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define MAXE 1024
static char *keys[MAXE], *vals[MAXE];
static int n;
static char req[65536], out[65536];
static char reply16[262144];

static void st_free(void) { for (int i = 0; i < n; i++) { free(keys[i]); free(vals[i]); } n = 0; }

static const char *st_get(const char *k) {
    for (int i = 0; i < n; i++) if (!strcmp(keys[i], k)) return vals[i];
    return "";
}

static void st_set(const char *k, const char *v) {
    for (int i = 0; i < n; i++) if (!strcmp(keys[i], k)) { free(vals[i]); vals[i] = strdup(v); return; }
    if (n < MAXE) { keys[n] = strdup(k); vals[n] = strdup(v); n++; }
}

static int st_load(const char *path) {
    FILE *f = fopen(path, "r");
    char line[4096];
    if (!f) return -1;
    while (fgets(line, sizeof line, f)) {
        char *eq = strchr(line, '=');
        if (!eq) continue;
        *eq = 0;
        line[strcspn(line, "\r")] = 0;
        eq[1 + strcspn(eq + 1, "\r\n")] = 0;
        st_set(line, eq + 1);
    }
    fclose(f);
    return 0;
}

static void st_save(const char *path) {
    FILE *f = fopen(path, "w");
    if (!f) return;
    for (int i = 0; i < n; i++) fprintf(f, "%s=%s\n", keys[i], vals[i]);
    fclose(f);
}

static size_t conv(const char *to, const char *from, char *in, size_t inlen, char *dst, size_t dstlen) {
    iconv_t cd = iconv_open(to, from);
    char *o = dst;
    size_t left = dstlen;
    if (cd == (iconv_t)-1) return 0;
    iconv(cd, &in, &inlen, &o, &left);
    iconv_close(cd);
    return dstlen - left;
}

/* The text of <name>...</name> under input, unescaped; "" when absent or empty. */
static const char *in_get(const char *name, char *buf, size_t len) {
    char open[128], empty[128], close[128];
    const char *s = strstr(req, "<input>"), *p, *e;
    buf[0] = 0;
    if (!s) return buf;
    snprintf(open, sizeof open, "<%s>", name);
    snprintf(empty, sizeof empty, "<%s />", name);
    snprintf(close, sizeof close, "</%s>", name);
    p = strstr(s, open);
    if (!p) return buf;
    p += strlen(open);
    e = strstr(p, close);
    if (!e) return buf;
    size_t k = 0;
    while (p < e && k + 1 < len) {
        if (*p == '&') {
            const char *ents[] = { "&lt;", "<", "&gt;", ">", "&amp;", "&", "&quot;", "\"", "&apos;", "'" };
            int hit = 0;
            for (int i = 0; i < 10; i += 2)
                if (!strncmp(p, ents[i], strlen(ents[i]))) { buf[k++] = ents[i + 1][0]; p += strlen(ents[i]); hit = 1; break; }
            if (hit) continue;
        }
        buf[k++] = *p++;
    }
    buf[k] = 0;
    return buf;
}

static int has_input(const char *name) {
    char open[128], empty[128];
    snprintf(open, sizeof open, "<%s>", name);
    snprintf(empty, sizeof empty, "<%s />", name);
    return strstr(req, open) || strstr(req, empty);
}

static void put(const char *name, const char *value) {
    size_t l = strlen(out);
    l += snprintf(out + l, sizeof out - l, "<%s>", name);
    for (const char *p = value; *p && l + 8 < sizeof out; p++) {
        if (*p == '<') l += snprintf(out + l, sizeof out - l, "&lt;");
        else if (*p == '>') l += snprintf(out + l, sizeof out - l, "&gt;");
        else if (*p == '&') l += snprintf(out + l, sizeof out - l, "&amp;");
        else out[l++] = *p, out[l] = 0;
    }
    snprintf(out + l, sizeof out - l, "</%s>", name);
}

static void putint(const char *name, long v) { char b[32]; snprintf(b, sizeof b, "%ld", v); put(name, b); }

static void now(char *b, size_t len) { time_t t = time(NULL); strftime(b, len, "%Y%m%d%H%M%S", localtime(&t)); }

/* A number as wide as the volume's start number, e.g. qshm 00000001 + 4 -> 00000005. */
static void hm(char *b, size_t len, const char *qshm, long v) { snprintf(b, len, "%0*ld", (int)strlen(qshm), v); }

static unsigned long hash(const char *s) { unsigned long h = 5381; while (*s) h = h * 33 + (unsigned char)*s++; return h; }

/* fields of fp.<fplxdm>.<fphm>: fpdm|kprq|fpzt|sczt|je|se */
static void fp_fields(const char *v, char f[6][128]) {
    int i = 0;
    size_t k = 0;
    memset(f, 0, 6 * 128);
    for (const char *p = v; *p && i < 6; p++) {
        if (*p == '|') { i++; k = 0; continue; }
        if (k < 127) f[i][k++] = *p;
    }
}

static void fp_put(const char *key, char f[6][128]) {
    char v[800];
    snprintf(v, sizeof v, "%s|%s|%s|%s|%s|%s", f[0], f[1], f[2], f[3], f[4], f[5]);
    st_set(key, v);
}

/* The first invoice of a kind not yet uploaded; -1 when none. */
static int first_pending(const char *fplxdm, int *count) {
    char prefix[64], f[6][128];
    int first = -1;
    snprintf(prefix, sizeof prefix, "fp.%s.", fplxdm);
    *count = 0;
    for (int i = 0; i < n; i++) {
        if (strncmp(keys[i], prefix, strlen(prefix))) continue;
        fp_fields(vals[i], f);
        if (!strcmp(f[3], "0")) { if (first < 0) first = i; (*count)++; }
    }
    return first;
}

static void put_fp(const char *key, const char *val) {
    char f[6][128];
    fp_fields(val, f);
    put("fpdm", f[0]); put("fphm", strrchr(key, '.') + 1); put("kprq", f[1]);
    put("fpzt", f[2]); put("sczt", f[3]); put("je", f[4]); put("se", f[5]);
}

int SetVerifyFlagX(int flag) { return 0; }

const void *OperateDiskF(const char *xml) {
    const char *path = getenv("YYSKPC_STATE");
    char id[64] = "", a[4096], b[512], c[512], key[8192], t[32];
    char code[16] = "0", msg[256] = "成功";
    int save = 0;
    const char *p;

    req[conv("UTF-8", "GBK", (char *)xml, strlen(xml), req, sizeof req - 1)] = 0;
    if ((p = strstr(req, "<business id=\""))) sscanf(p + 14, "%63[^\"]", id);
    out[0] = 0;
    st_free();
    if (!path || st_load(path) < 0) {
        strcpy(code, "-1"); strcpy(msg, "未找到设备（YYSKPC_STATE）");
        goto reply;
    }
    if (has_input("skpkl") && strcmp(in_get("skpkl", a, sizeof a), st_get("skpkl"))) {
        strcpy(code, "101"); strcpy(msg, "税控盘口令错误"); goto reply;
    }
    if (has_input("keypwd") && strcmp(in_get("keypwd", a, sizeof a), st_get("keypwd"))) {
        strcpy(code, "102"); strcpy(msg, "证书口令错误"); goto reply;
    }
    in_get("fplxdm", b, sizeof b);

    if (!strcmp(id, "SKPXXCX")) {
        put("nsrsbh", st_get("nsrsbh")); put("skpbh", st_get("skpbh")); put("kpjh", st_get("kpjh"));
        put("fplxdm", st_get("fplxdm")); now(t, sizeof t); put("dqsz", t);
    } else if (!strcmp(id, "ZSXXCX")) {
        put("swjgdm", st_get("swjgdm")); put("swjgmc", st_get("swjgmc"));
    } else if (!strcmp(id, "HQCSHZZ")) {
        now(t, sizeof t);
        snprintf(a, sizeof a, "%s%s", st_get("skpbh"), t);
        st_set("zz", a); save = 1; put("zz", a);
    } else if (!strcmp(id, "SKPCSH")) {
        st_set("csxx", in_get("csxx", a, sizeof a)); save = 1;
    } else if (!strcmp(id, "ZCMDR")) {
        st_set("zcmxx", in_get("zcmxx", a, sizeof a)); save = 1;
    } else if (!strcmp(id, "YBJSZ")) {
        snprintf(key, sizeof key, "%s.top", b); st_set(key, in_get("top", a, sizeof a));
        snprintf(key, sizeof key, "%s.left", b); st_set(key, in_get("left", a, sizeof a)); save = 1;
    } else if (!strcmp(id, "GPXXCX") || !strcmp(id, "FPKJ")) {
        char qshm[64], k2[256];
        long fpfs, syfs;
        snprintf(key, sizeof key, "%s.qshm", b); snprintf(qshm, sizeof qshm, "%s", st_get(key));
        snprintf(key, sizeof key, "%s.fpfs", b); fpfs = atol(st_get(key));
        snprintf(key, sizeof key, "%s.syfs", b); syfs = atol(st_get(key));
        snprintf(k2, sizeof k2, "%s.fpdm", b);
        if (!strcmp(id, "GPXXCX")) {
            put("fpdm", st_get(k2)); put("qshm", qshm);
            hm(a, sizeof a, qshm, atol(qshm) + fpfs - 1); put("zzhm", a);
            putint("fpfs", fpfs); putint("syfs", syfs);
            snprintf(key, sizeof key, "%s.lgrq", b); put("lgrq", st_get(key));
            put("dqfpdm", syfs > 0 ? st_get(k2) : "");
            hm(a, sizeof a, qshm, atol(qshm) + fpfs - syfs); put("dqfphm", syfs > 0 ? a : "");
        } else if (syfs <= 0) {
            strcpy(code, "201"); strcpy(msg, "无可用发票");
        } else {
            char f[6][128] = { "" };
            hm(c, sizeof c, qshm, atol(qshm) + fpfs - syfs);
            snprintf(key, sizeof key, "%s.syfs", b);
            snprintf(a, sizeof a, "%ld", syfs - 1); st_set(key, a);
            now(t, sizeof t);
            snprintf(f[0], 128, "%s", st_get(k2)); snprintf(f[1], 128, "%s", t);
            strcpy(f[2], "00"); strcpy(f[3], "0");
            snprintf(key, sizeof key, "fp.%s.%s", b, c); fp_put(key, f); save = 1;
            put("fpdm", f[0]); put("fphm", c); put("kprq", t);
            snprintf(a, sizeof a, "%s%s%s%s", st_get("nsrsbh"), f[0], c, t);
            snprintf(k2, sizeof k2, "%020lu", hash(a)); put("jym", k2);
            snprintf(k2, sizeof k2, "%016lx%016lx", hash(a), hash(k2)); put("skm", k2);
        }
    } else if (!strcmp(id, "FPZF") || !strcmp(id, "FPDY") || (!strcmp(id, "FPCX") && strcmp(in_get("cxfs", a, sizeof a), "1"))) {
        char f[6][128];
        snprintf(key, sizeof key, "fp.%s.%s", b, in_get("fphm", a, sizeof a));
        fp_fields(st_get(key), f);
        if (!*st_get(key) || strcmp(f[0], in_get("fpdm", c, sizeof c))) {
            strcpy(code, "202"); strcpy(msg, "发票不存在");
        } else if (!strcmp(id, "FPZF")) {
            strcpy(f[2], "01"); strcpy(f[3], "0"); fp_put(key, f); save = 1;
        } else if (!strcmp(id, "FPDY")) {
            snprintf(a, sizeof a, "%s|%s|%s", b, key + strlen(b) + 4, in_get("dyjmc", c, sizeof c));
            st_set("lastprint", a); save = 1;
        } else {
            put_fp(key, st_get(key)); put("skm", ""); put("jym", "");
        }
    } else if (!strcmp(id, "FPCX")) {
        int count, i = first_pending(b, &count);
        if (i < 0) { strcpy(code, "203"); strcpy(msg, "无离线发票"); }
        else { put_fp(keys[i], vals[i]); put("skm", ""); put("jym", ""); }
    } else if (!strcmp(id, "FPSC") || !strcmp(id, "FPCXWSC")) {
        int count, i = first_pending(b, &count), zf = 0;
        char f[6][128];
        if (!strcmp(id, "FPCXWSC")) {
            for (int j = 0; j < n; j++) {
                snprintf(key, sizeof key, "fp.%s.", b);
                if (strncmp(keys[j], key, strlen(key))) continue;
                fp_fields(vals[j], f);
                if (!strcmp(f[3], "0") && !strcmp(f[2], "01")) zf++;
            }
            putint("wscfpzs", count - zf); putint("wsczffpzs", zf);
        } else if (!strcmp(in_get("czlx", a, sizeof a), "1") && i >= 0) {
            fp_fields(vals[i], f);
            putint("fpzs", 1);
            snprintf(a, sizeof a, "%s,%s,%s,%s,%s,%s", f[0], strrchr(keys[i], '.') + 1, f[1], f[2], f[4], f[5]);
            put("fpmx", a);
        } else {
            putint("fpzs", !strcmp(a, "1") ? 0 : count); put("fpmx", "");
        }
    } else if (!strcmp(id, "FPGX")) {
        /* mxjgmw: 72 characters, the invoice number, then 20 characters */
        char f[6][128];
        size_t l = strlen(in_get("mxjgmw", a, sizeof a));
        if (l < 92) { strcpy(code, "204"); strcpy(msg, "明细结果密文错误"); goto reply; }
        snprintf(key, sizeof key, "fp.%s.%.*s", b, (int)(l - 92), a + 72);
        if (!*st_get(key)) { strcpy(code, "202"); strcpy(msg, "发票不存在"); goto reply; }
        fp_fields(st_get(key), f); strcpy(f[3], "1"); fp_put(key, f); save = 1;
    } else if (!strcmp(id, "JKSJCX")) {
        put("ptlx", st_get("ptlx")); put("ptxh", st_get("ptxh"));
        snprintf(key, sizeof key, "%s.lxkpsc", b); put("lxkpsc", st_get(key));
        snprintf(key, sizeof key, "%s.lxzsljje", b); put("lxzsljje", st_get(key));
        snprintf(key, sizeof key, "%s.dzkpxe", b); put("dzkpxe", st_get(key));
        put("lxkzxx", st_get("lxkzxx"));
    } else if (!strcmp(id, "QCJHMSJS")) {
        snprintf(a, sizeof a, "%08lX", hash(in_get("cjh", c, sizeof c)) & 0xFFFFFFFFUL); put("sjs", a);
    } else {
        strcpy(code, "999"); strcpy(msg, "不支持的业务");
    }
    if (save) st_save(path);

reply:;
    static char full[70000];
    snprintf(full, sizeof full, "<?xml version=\"1.0\" encoding=\"gbk\"?><business id=\"%s\"><body><output><returncode>%s</returncode><returnmsg>%s</returnmsg>%s</output></body></business>",
             id, code, msg, strcmp(code, "0") ? "" : out);
    size_t len = conv("UTF-16LE", "UTF-8", full, strlen(full), reply16, sizeof reply16 - 2);
    reply16[len] = reply16[len + 1] = 0;
    return reply16;
}
