/* A stand-in for the Windows shell's SHGetFolderPath, built as libshell32.so for Mono.
   CSIDL_COMMON_APPDATA is the folder that the environment variable ProgramData names,
   as on Windows; any other folder, or no such variable, fails with E_FAIL. */
#include <stdlib.h>
#include <string.h>

#define CSIDL_COMMON_APPDATA 0x23
#define MAX_PATH 260
#define E_FAIL ((int)0x80004005)

int SHGetFolderPath(int hwnd, int folder, int token, int flags, char *path)
{
	const char *data = getenv("ProgramData");
	path[0] = '\0';
	if (folder != CSIDL_COMMON_APPDATA || data == NULL)
		return E_FAIL;
	strncat(path, data, MAX_PATH - 1);
	return 0;
}
