/*
 * Polls an operation on a thread-pool task until it succeeds or the retry budget runs out. Missing
 * settings fall back to a 500 ms interval and 5 retries.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace ALLATO.Framework.Iterating;

public static class Retry
{
    private static readonly RetrySettings s_defaultSettings = new RetrySettings(TimeSpan.FromMilliseconds(500), 5);

    [NotNull]
    public static async Task<bool> WhileFalse([NotNull] Func<bool> argPredicate, RetrySettings? argSettings = null)
    {
        var settings = argSettings ?? s_defaultSettings;

        return await Task.Run(
            () =>
            {
                var   numRetries = 0;
                // The first call happens before any wait, so with the defaults the predicate runs
                // at most six times, with about 2.5 s of waiting in total. Each wait blocks the
                // pool thread.
                var   success    = argPredicate();

                while (success == false && numRetries < settings.MaxRetries)
                {
                    Task.Delay(settings.Interval).Wait();
                    ++numRetries;
                    success    = argPredicate();
                }

                return success;
            }
        );
    }

    public static async Task<TValue> WhileNull<TValue>([NotNull] Func<TValue> argOperation, RetrySettings? argSettings = null)
    where TValue : class
    {
        var settings = argSettings ?? s_defaultSettings;

        return await Task.Run(
            () =>
            {
                var   numRetries = 0;
                var   result     = argOperation();

                while (result == null && numRetries < settings.MaxRetries)
                {
                    Task.Delay(settings.Interval).Wait();
                    ++numRetries;
                    result     = argOperation();
                }

                // A result that is still null after the last attempt is returned as null, not
                // raised as an exception.
                return result;
            }
        );
    }
}
