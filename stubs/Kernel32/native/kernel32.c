/* Stand-in for the two kernel32.dll thread functions that LowIOPriorityHelper calls.
   Background mode lowers the calling thread's scheduling priority (nice 19) and its end restores
   the priority the thread had before; as on Windows, the pseudo-handle means the calling thread. */
#include <stdint.h>
#include <sys/resource.h>
#include <sys/syscall.h>
#include <unistd.h>

#define THREAD_MODE_BACKGROUND_BEGIN 0x00010000
#define THREAD_MODE_BACKGROUND_END 0x00020000

static __thread int saved_nice;
static __thread int in_background;

void *GetCurrentThread(void)
{
    return (void *)(intptr_t)-2;
}

int SetThreadPriority(void *thread, int priority)
{
    pid_t tid = (pid_t)syscall(SYS_gettid);
    (void)thread;
    if (priority == THREAD_MODE_BACKGROUND_BEGIN) {
        if (in_background)
            return 0;
        saved_nice = getpriority(PRIO_PROCESS, (id_t)tid);
        if (setpriority(PRIO_PROCESS, (id_t)tid, 19) != 0)
            return 0;
        in_background = 1;
        return 1;
    }
    if (priority == THREAD_MODE_BACKGROUND_END) {
        if (!in_background)
            return 0;
        in_background = 0;
        return setpriority(PRIO_PROCESS, (id_t)tid, saved_nice) == 0;
    }
    return 0;
}
