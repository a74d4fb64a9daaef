/* Stand-in for the Windows DLLs that FendeNorUtils calls (wininet, crypt32, kernel32).
 * Built by FendeNorUtils.csproj into libwininet.so, libcrypt32.so and libkernel32.so,
 * which Mono loads for DllImport("wininet.dll"), ("crypt32") and ("kernel32").
 * CryptProtectData is not Windows' DPAPI: a reversible transform keyed by the entropy,
 * the store (user or machine) and, for the user store, the user id. */
#include <ifaddrs.h>
#include <net/if.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define LAN 0x02
#define LOCAL_MACHINE 0x4
#define HEAD 9 /* "GYDP", store byte, 4-byte check */

typedef struct { int size; unsigned char *data; } Blob;

/* connected when an interface other than loopback is up */
int InternetGetConnectedState(int *desc, int reserved)
{
	struct ifaddrs *all, *a;
	int up = 0;
	*desc = 0;
	if (getifaddrs(&all) != 0)
		return 0;
	for (a = all; a; a = a->ifa_next)
		if ((a->ifa_flags & IFF_UP) && !(a->ifa_flags & IFF_LOOPBACK))
			up = 1;
	freeifaddrs(all);
	if (up)
		*desc = LAN;
	return up;
}

static uint32_t key_of(const Blob *entropy, int flags)
{
	uint32_t h = 2166136261u;
	int i;
	for (i = 0; entropy && i < entropy->size; i++)
		h = (h ^ entropy->data[i]) * 16777619u;
	h ^= (flags & LOCAL_MACHINE) ? 0x4d414348u : (uint32_t)getuid() * 2654435761u;
	return h ? h : 1;
}

static void crypt_bytes(unsigned char *out, const unsigned char *in, int n, uint32_t key)
{
	int i;
	for (i = 0; i < n; i++) {
		key ^= key << 13; key ^= key >> 17; key ^= key << 5;
		out[i] = in[i] ^ (unsigned char)key;
	}
}

static uint32_t check_of(const unsigned char *p, int n, uint32_t key)
{
	uint32_t h = key;
	int i;
	for (i = 0; i < n; i++)
		h = (h ^ p[i]) * 16777619u;
	return h;
}

int CryptProtectData(Blob *in, const void *descr, Blob *entropy, void *reserved,
	void *prompt, int flags, Blob *out)
{
	uint32_t key = key_of(entropy, flags), check = check_of(in->data, in->size, key);
	unsigned char *p = malloc(in->size + HEAD);
	if (!p)
		return 0;
	memcpy(p, "GYDP", 4);
	p[4] = (flags & LOCAL_MACHINE) ? 1 : 0;
	memcpy(p + 5, &check, 4);
	crypt_bytes(p + HEAD, in->data, in->size, key);
	out->size = in->size + HEAD;
	out->data = p;
	return 1;
}

/* refuses data it did not make, or made for another store, entropy or user */
int CryptUnprotectData(Blob *in, void *descr, Blob *entropy, void *reserved,
	void *prompt, int flags, Blob *out)
{
	uint32_t key = key_of(entropy, flags), check;
	unsigned char *p;
	int n = in->size - HEAD;
	if (n < 0 || memcmp(in->data, "GYDP", 4) != 0 || in->data[4] != ((flags & LOCAL_MACHINE) ? 1 : 0))
		return 0;
	p = malloc(n ? n : 1);
	if (!p)
		return 0;
	crypt_bytes(p, in->data + HEAD, n, key);
	memcpy(&check, in->data + 5, 4);
	if (check != check_of(p, n, key)) {
		free(p);
		return 0;
	}
	out->size = n;
	out->data = p;
	return 1;
}

void *LocalFree(void *mem)
{
	free(mem);
	return NULL;
}
