using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Cynerel.Launcher.Core.Models;

namespace Cynerel.Launcher.Core.Services;

public interface IManifestService
{
    Task<ClientManifest> FetchAsync(string url);
}

public class ManifestService(HttpClient http) : IManifestService
{
    public async Task<ClientManifest> FetchAsync(string url) =>
        await http.GetFromJsonAsync<ClientManifest>(url) ?? throw new InvalidDataException("The client manifest is empty.");
}
