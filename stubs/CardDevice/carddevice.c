/* Stands in for the card reader drivers HCE300_API.DLL, lk60xWIN.dll, HW300.DLL and MWRF32.DLL: one card kept in a file (CARD_DEVICE_FILE, default card.dat). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* The file: an M1 S50 card (64 blocks of 16 bytes), then magnetic stripe tracks 1 to 3 (128 bytes each). */
#define M1_SIZE 1024
#define TRACK_SIZE 128
static unsigned char card[M1_SIZE + 3 * TRACK_SIZE];
static int hce_open = 0, rf_handle = 0, rf_selected = 0, rf_sector = -1;
static unsigned char rf_keys[16][6];

static const char *card_file(void)
{
    const char *ls_file = getenv("CARD_DEVICE_FILE");
    return ls_file && *ls_file ? ls_file : "card.dat";
}

/* A blank card: serial 5A 47 31 01 in block 0, every sector trailer on key FFFFFFFFFFFF, empty tracks. */
static void load(void)
{
    FILE *f = fopen(card_file(), "rb");
    if (f && fread(card, 1, sizeof card, f) == sizeof card) { fclose(f); return; }
    if (f) fclose(f);
    memset(card, 0, sizeof card);
    memcpy(card, "\x5A\x47\x31\x01\x0D\x08\x04\x00", 8);
    for (int s = 0; s < 16; s++)
        memcpy(card + (s * 4 + 3) * 16, "\xFF\xFF\xFF\xFF\xFF\xFF\xFF\x07\x80\x69\xFF\xFF\xFF\xFF\xFF\xFF", 16);
}

static int save(void)
{
    FILE *f = fopen(card_file(), "wb");
    if (!f) return 1;
    size_t n = fwrite(card, 1, sizeof card, f);
    return fclose(f) != 0 || n != sizeof card;
}

static char *track(int no) { return (char *)card + M1_SIZE + (no - 1) * TRACK_SIZE; }

/* Track 2 holds at most 40 characters of 0-9 : ; < = > ?; tracks 1 and 3 up to 79 and 107. */
static int store_track(int no, const char *data, int len)
{
    static const int maxlen[3] = { 79, 40, 107 };
    if (no < 1 || no > 3 || len > maxlen[no - 1]) return 1;
    for (int i = 0; i < len; i++)
        if (no == 2 && (data[i] < '0' || data[i] > '?')) return 1;
    load();
    memset(track(no), 0, TRACK_SIZE);
    memcpy(track(no), data, len);
    return save();
}

/* HCE300_API.DLL: a magnetic stripe reader/writer on a COM port. */
int HCE300_Open(int port) { hce_open = port > 0; return !hce_open; }
int HCE300_Close(void) { hce_open = 0; return 0; }
int HCE300_SetTrack2Density(int bpi) { return !hce_open || (bpi != 0 && bpi != 1); }
int HCE300_SetRecordFormat(int format) { return !hce_open || format != 0; }
int HCE300_Break(void) { return !hce_open; }
int HCE300_Reset(int way) { return !hce_open; }

int HCE300_Read(int no, char *buf)
{
    if (!hce_open || no < 1 || no > 3) return 1;
    load();
    if (!*track(no)) return 2;
    strcpy(buf, track(no));
    return 0;
}

int HCE300_Write(int no, const char *data) { return !hce_open || store_track(no, data, strlen(data)); }

/* lk60xWIN.dll: track 2 with its sentinels, ";data?", per call on the port named in comp. */
int Rcard(const char *comp, char *data)
{
    load();
    if (strncmp(comp, "COM", 3) || !*track(2)) return -1;
    sprintf(data, ";%s?", track(2));
    return strlen(data);
}

int Wcard(const char *comp, const char *data)
{
    int len = strlen(data);
    if (strncmp(comp, "COM", 3) || len < 2 || data[0] != ';' || data[len - 1] != '?') return -1;
    return store_track(2, data + 1, len - 2) ? -1 : 0;
}

/* HW300.DLL: reads or writes the tracks whose lengths are given; a read answers track 2 only. */
int ReadCard(int port, int no, int timeout, char *t1, int *t1len, char *t2, int *t2len, char *t3, int *t3len)
{
    load();
    int len = strlen(track(2));
    if (port <= 0 || no != 2 || !len || len > *t2len) return 1;
    *t1 = *t3 = 0;
    *t1len = *t3len = 0;
    strcpy(t2, track(2));
    *t2len = len;
    return 0;
}

int WriteCard(int port, int timeout, const char *t1, int t1len, const char *t2, int t2len, const char *t3, int t3len)
{
    if (port <= 0) return 1;
    if (t1len > 0 && store_track(1, t1, t1len)) return 1;
    if (t2len > 0 && store_track(2, t2, t2len)) return 1;
    return t3len > 0 && store_track(3, t3, t3len);
}

/* MWRF32.DLL (also mwrf32.dll, mwhrf_bj.dll): a contactless M1 S50 reader; a card lies on it at all times. */
long rf_init(short port, int baud) { rf_handle = 3; rf_selected = 0; rf_sector = -1; return rf_handle; }
short rf_exit(long icdev) { rf_handle = 0; return 0; }
short rf_beep(long icdev, int msec) { return icdev != rf_handle || !rf_handle; }

short rf_get_status(long icdev, unsigned char *state)
{
    if (icdev != rf_handle || !rf_handle) return 1;
    strcpy((char *)state, "CARDDEVICE V1.0");
    return 0;
}

short rf_srd_snr(long icdev, int len, unsigned char *buf)
{
    if (icdev != rf_handle || !rf_handle) return 1;
    memcpy(buf, "CD00000000000001", len < 16 ? len : 16);
    return 0;
}

short rf_request(long icdev, unsigned char mode, unsigned short *tagtype)
{
    if (icdev != rf_handle || !rf_handle) return 1;
    *tagtype = 0x0004;
    return 0;
}

short rf_anticoll(long icdev, unsigned char bcnt, unsigned int *snr)
{
    if (icdev != rf_handle || !rf_handle) return 1;
    load();
    memcpy(snr, card, 4);
    return 0;
}

short rf_select(long icdev, unsigned int snr, unsigned char *size)
{
    if (icdev != rf_handle || !rf_handle || memcmp(&snr, card, 4)) return 1;
    rf_selected = 1;
    rf_sector = -1;
    *size = 0x08;
    return 0;
}

short rf_card(long icdev, unsigned char mode, unsigned int *snr)
{
    unsigned short tagtype;
    unsigned char size;
    return rf_request(icdev, mode, &tagtype) || rf_anticoll(icdev, 0, snr) || rf_select(icdev, *snr, &size);
}

short rf_halt(long icdev) { rf_selected = 0; rf_sector = -1; return icdev != rf_handle; }

/* Key A sits in bytes 0-5 of the sector trailer, key B in bytes 10-15; modes 0-3 use key A, 4-7 key B. */
static short authenticate(unsigned char mode, int sector, const unsigned char *key)
{
    rf_sector = -1;
    if (!rf_selected || sector > 15) return 1;
    load();
    if (memcmp(card + (sector * 4 + 3) * 16 + (mode < 4 ? 0 : 10), key, 6)) return 4;
    rf_sector = sector;
    return 0;
}

short rf_authentication_key(long icdev, unsigned char mode, unsigned char addr, unsigned char *key)
{
    return icdev != rf_handle ? 1 : authenticate(mode, addr / 4, key);
}

short rf_load_key(long icdev, unsigned char mode, unsigned char secnr, unsigned char *key)
{
    if (icdev != rf_handle || !rf_handle || secnr > 15) return 1;
    memcpy(rf_keys[secnr], key, 6);
    return 0;
}

short rf_authentication(long icdev, unsigned char mode, unsigned char secnr)
{
    return icdev != rf_handle || secnr > 15 ? 1 : authenticate(mode, secnr, rf_keys[secnr]);
}

/* A block is read or written only in the sector last authenticated; key A reads back as zeros; block 0 is read-only. */
short rf_read(long icdev, unsigned char addr, unsigned char *data)
{
    if (icdev != rf_handle || addr / 4 != rf_sector) return 1;
    load();
    memcpy(data, card + addr * 16, 16);
    if (addr % 4 == 3) memset(data, 0, 6);
    return 0;
}

short rf_write(long icdev, unsigned char addr, unsigned char *data)
{
    if (icdev != rf_handle || addr / 4 != rf_sector || addr == 0) return 1;
    load();
    memcpy(card + addr * 16, data, 16);
    return save();
}

/* Two characters a byte and no terminator: the callers give asc exactly 2 * len bytes. */
short hex_a(const unsigned char *hex, char *asc, short len)
{
    for (int i = 0; i < len; i++)
    {
        asc[2 * i] = "0123456789ABCDEF"[hex[i] >> 4];
        asc[2 * i + 1] = "0123456789ABCDEF"[hex[i] & 15];
    }
    return 0;
}

/* The _hex calls carry a block as 32 hexadecimal characters (no terminator). */
short rf_read_hex(long icdev, unsigned char addr, char *data)
{
    unsigned char block[16];
    char text[33];
    short st = rf_read(icdev, addr, block);
    if (st) return st;
    hex_a(block, text, 16);
    memcpy(data, text, 32);
    return 0;
}

/* A-F/a-f are 10-15, any other character the low four bits of its distance from '0' (a padding space is 0). */
static int nibble(char c)
{
    return c >= 'A' && c <= 'F' ? c - 'A' + 10 : c >= 'a' && c <= 'f' ? c - 'a' + 10 : (c - '0') & 15;
}

short rf_write_hex(long icdev, int addr, const char *data)
{
    unsigned char block[16];
    for (int i = 0; i < 16; i++)
    {
        block[i] = nibble(data[2 * i]) << 4 | nibble(data[2 * i + 1]);
    }
    return rf_write(icdev, (unsigned char)addr, block);
}
