/*
 * Injectable connection check that can be cancelled through a token and reports success as a bool.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CalraTo.ConnectionTesting
{
    public interface IConnectionTestingController : DependencyInjectionFramework.IInjectable
    {
        Task<bool> CheckConnectionsAsync(CancellationToken token);
    }
}
