 using System.Diagnostics.CodeAnalysis;
 using System.Runtime.CompilerServices;
 
 namespace LinuxHost.Extensions;
 
 [SuppressMessage("ReSharper", "CheckNamespace")]
 [SuppressMessage("Compiler", "CS0436:Type conflicts with imported type")]
 public static class IEnumerableExtensions
 {
     /// <summary>
     /// Converts a regular enumerable to an asynchronous enumerable 
     /// </summary>
     /// <param name="enumerable">Enumerable to convert</param>
     /// <param name="cancellationToken">Optional cancellation token</param>
     /// <typeparam name="T">Item type of the enumerable</typeparam>
     /// <returns>Asynchronous enumerable wrapper around the given <paramref name="enumerable"/></returns>
     public static async IAsyncEnumerable<T> ToEnumerableAsync<T>(this IEnumerable<T> enumerable,
         [EnumeratorCancellation] CancellationToken cancellationToken = default)
     {
         foreach(var i in enumerable)
         {
             // Cancellation is checked before each item, so a cancelled token stops the loop
             // without yielding the next element.
             cancellationToken.ThrowIfCancellationRequested();
             yield return i;
             // Yielding after each item returns control to the scheduler, so a long synchronous
             // source does not block the consumer's thread.
             await Task.Yield();
         }
     }
 }
