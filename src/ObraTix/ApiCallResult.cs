/*
 * Pairs an exchange id with a string result that is completed later, resuming awaiters
 * asynchronously.
 */
namespace ObraTix;

public class ApiCallResult
{
    public Guid ExchangeId { get; set; }
    public TaskCompletionSource<string> ResponseSource { get; set; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
}
