using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Cynerel.Launcher.Core.Models;

namespace Cynerel.Launcher.Core.Services;

public interface IAddonManifestService
{
    Task<AddonManifest> FetchAsync(string url);
}

public class AddonManifestService(HttpClient http) : IAddonManifestService
{
    public async Task<AddonManifest> FetchAsync(string url) =>
        await http.GetFromJsonAsync<AddonManifest>(url) ?? throw new InvalidDataException("The add-on catalogue is empty.");
}
