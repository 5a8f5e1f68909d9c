/*
 * Local database context that looks up users by username, inserts users and is disposed
 * explicitly.
 */
using CalraTo.UserManagement.Models;
using System.Threading.Tasks;

namespace CalraTo.Data
{
    public interface ICalraToDbContext
    {
		Task<CalraToUserModel> GetUserByUsernameAsync (string username);
		Task<CalraToUserModel> InserUserAsync(CalraToUserModel user);
		void Dispose();
    }
}
