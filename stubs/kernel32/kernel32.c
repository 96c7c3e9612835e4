/* Stand-in for the Windows console calls of kernel32.dll that Program.cs imports, for Mono on
   Linux: the program's App.config maps kernel32.dll to this libkernel32.so. */
#include <unistd.h>

/* Whether the process was started from a terminal. */
int AttachConsole(int process_id)
{
    (void)process_id;
    return isatty(STDIN_FILENO);
}

int FreeConsole(void)
{
    return 1;
}
