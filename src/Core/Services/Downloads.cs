using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Cynerel.Launcher.Core.Services;

internal static class Downloads
{
    /// <summary>Copies the body at url into target, calling onRead with each chunk's byte count.</summary>
    public static async Task CopyToAsync(HttpClient http, string url, Stream target, Action<long> onRead)
    {
        using var response = await http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
        response.EnsureSuccessStatusCode();
        await using var body = await response.Content.ReadAsStreamAsync();
        var buffer = new byte[81920];
        int read;
        while ((read = await body.ReadAsync(buffer)) > 0)
        {
            await target.WriteAsync(buffer.AsMemory(0, read));
            onRead(read);
        }
    }
}
