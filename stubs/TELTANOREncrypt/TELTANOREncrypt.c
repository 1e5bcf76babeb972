/*
 * Stand-in for the native TELTANOREncrypt.dll, which can't be had here.
 * It is not the real cipher: it has the C interface that modGlobal's declarations
 * call, and a reversible transform that depends on the salt and on both keys.
 * Each function reads slen bytes of from, writes slen bytes into into, and
 * returns 0, or -1 when it can't work (a missing key or buffer).
 */
#include <stdint.h>

/* Folds a NUL-terminated string into a 32-bit hash (FNV-1a). */
static uint32_t mix(uint32_t hash, const char *text)
{
    for (; *text; text++)
    {
        hash ^= (unsigned char)*text;
        hash *= 16777619u;
    }
    return hash;
}

/* Adds (direction 1) or takes away (direction -1) a keystream seeded by salt and keys. */
static int64_t transform(const char *salt, const unsigned char *from, unsigned char *into,
                         const int64_t *slen, const char *key1, const char *key2, int direction)
{
    if (!salt || !from || !into || !slen || !key1 || !key2 || !*key1 || !*key2)
    {
        return -1;
    }
    uint32_t state = mix(mix(mix(2166136261u, salt), key1), key2);
    if (state == 0)
    {
        state = 1;
    }
    for (int64_t i = 0; i < *slen; i++)
    {
        state ^= state << 13;
        state ^= state >> 17;
        state ^= state << 5;
        into[i] = (unsigned char)(from[i] + direction * (int)(state & 0xff));
    }
    return 0;
}

int64_t TELTANOREncryptString(const char *salt, const unsigned char *from, unsigned char *into,
                              const int64_t *slen, const char *key1, const char *key2)
{
    return transform(salt, from, into, slen, key1, key2, 1);
}

int64_t TELTANORDecryptString(const char *salt, const unsigned char *from, unsigned char *into,
                              const int64_t *slen, const char *key1, const char *key2)
{
    return transform(salt, from, into, slen, key1, key2, -1);
}
