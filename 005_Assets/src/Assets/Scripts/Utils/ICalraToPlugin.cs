/*
 * Injectable plugin that opens a file path and reports success.
 */
using DependencyInjectionFramework;
using System.Threading.Tasks;

namespace CalraTo.Utils
{
	public interface ICalraToPlugin : IInjectable
	{
		Task<bool> OpenFile(string filePath);
	}
}
