// Stands in for TCPDebugTrace.TCPDebugTrace, the author's usage counter, which reports each start to
// the maker's server. A plain stand-in: it does nothing and opens no connection.
namespace TCPDebugTrace;

public class TCPDebugTrace
{
    public Task SendInstallIncrementAsync(string productCode)
    {
        return Task.CompletedTask;
    }
}
