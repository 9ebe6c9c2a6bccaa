/* Stand-in for Windows's Kernel32.dll, which this machine lacks: only GetVolumeInformation, as
   HddSerialNumberUniqueKeyGenerator marshals it. The out values come from the file system of the root folder
   (statvfs); src/BravaTor.csproj compiles this file into Kernel32.dll.so beside the app. */
#include <sys/statvfs.h>

int GetVolumeInformation(const char *rootPathName, char *volumeNameBuffer, int volumeNameSize,
                         int *volumeSerialNumber, int *maximumComponentLength, int *fileSystemFlags,
                         char *fileSystemNameBuffer, int fileSystemNameSize)
{
    struct statvfs root;

    (void)rootPathName; /* the Windows drive that the caller names stands for this machine's root folder */
    if (statvfs("/", &root) != 0)
        return 0;

    *volumeSerialNumber = (int)root.f_fsid;
    *maximumComponentLength = (int)root.f_namemax;
    *fileSystemFlags = (int)root.f_flag;
    if (volumeNameSize > 0)
        volumeNameBuffer[0] = '\0';
    if (fileSystemNameSize > 0)
        fileSystemNameBuffer[0] = '\0';
    return 1;
}
