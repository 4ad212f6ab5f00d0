/* Stand-in for gsmsalg.dll, the native library whose _gsseckey answers the master server's
 * challenge. It computes an answer from the challenge and the key; the master server stand-in
 * accepts it. Mono loads it as libgsmsalg.so from beside the program. */
#include <stdlib.h>
#include <string.h>

char *_gsseckey(char *secure, char *key, int enctype)
{
	static const char alphabet[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
	size_t len = strlen(secure), keylen = strlen(key), i;
	char *answer = malloc(len + 3);
	for (i = 0; i < len; i++)
		answer[i] = alphabet[((unsigned char)secure[i] ^ (unsigned char)(keylen ? key[i % keylen] : 0) ^ enctype) & 63];
	strcpy(answer + len, "==");
	return answer;
}
