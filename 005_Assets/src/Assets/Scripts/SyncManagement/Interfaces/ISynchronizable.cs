/*
 * Objects that sync asynchronously and report whether they are syncing.
 */
using System.Threading.Tasks;

namespace CalraTo.SyncManagement.Interfaces
{
    public interface ISynchronizable 
    {
        bool IsSyncing();
		Task SyncDataAsync();
        
    }
}
