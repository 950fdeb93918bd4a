/*
 * Exposes a synchronous sequence as an async stream, yielding control to the scheduler after each
 * item.
 */
using System.Runtime.CompilerServices;

namespace AppleHost.Extensions;

public static class IEnumerableExtensions {
    public static async IAsyncEnumerable<T> ToEnumerableAsync<T>(
        this IEnumerable<T> enumerable,
        [EnumeratorCancellation] CancellationToken cancellationToken = default) {
        using var enumerator = enumerable.GetEnumerator();
        while (enumerator.MoveNext()) {
            var current = enumerator.Current;
            // Checked after each item is read, so cancellation throws before that item reaches the
            // caller.
            cancellationToken.ThrowIfCancellationRequested();
            yield return current;
            await Task.Yield();
        }
    }
}
