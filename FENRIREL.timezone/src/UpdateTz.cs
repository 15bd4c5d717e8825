#define UPDATE

#nullable enable

using System.Formats.Tar;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using FENRIREL.logger;

using Resources;

namespace FENRIREL.timezone;

public class UpdateTz
{
#if UPDATE

    static readonly string[] countries = new[]
    {
        StringTable.GetString96(), StringTable.GetString97(), StringTable.GetString98(),
        StringTable.GetString99(), StringTable.GetString100(),
        StringTable.GetString101(), StringTable.GetString102(), StringTable.GetString103(), StringTable.GetString104()
    };

    public static void Main(string []args)
    {
        string projectPath = args != null &&
                       args.Length > 0 &&
                       !String.IsNullOrWhiteSpace(args[0]) ? Path.GetFullPath(args[0]) : GetSourceFileDirectory() ;
        
        string tzsSourceFilePath = Path.Combine(projectPath , StringTable.GetString0());
        string iana2WindowsDownloadDirPath = Path.Combine(Path.GetTempPath() , StringTable.GetString77());
        
        string? dateLine = null;
        DateTime sourceDateTime = default;
        if (File.Exists(tzsSourceFilePath)) {
            dateLine = File.ReadLines(tzsSourceFilePath).FirstOrDefault(f => f.StartsWith(StringTable.GetString78()))
                ?.Replace(StringTable.GetString78(), StringTable.GetString79()).Trim();
            if (dateLine is not null) {
                sourceDateTime = DateTime.Parse(
                    Regex.Match(dateLine , StringTable.GetString80()).Groups[0].Value
                ).Date ;
            }
        }

        string gz = StringTable.GetString81();
        var downloadDateTimeOffset =
            GetLastModified(gz);
        DateTime downloadDate = downloadDateTimeOffset!.Value.DateTime.Date ;

        if ( dateLine is not null && downloadDate == sourceDateTime ) {
            return ;
        }

        /* 确保目录存在 */
        if (Directory.Exists(iana2WindowsDownloadDirPath))
        {
            Directory.Delete(iana2WindowsDownloadDirPath , true);
        }
        Directory.CreateDirectory(iana2WindowsDownloadDirPath);
        Directory.SetCurrentDirectory(iana2WindowsDownloadDirPath);

        string tzdata = StringTable.GetString82();
        string tzdataTar = StringTable.GetString83();
        using (var client = new HttpClient())
        using (var response = client.GetAsync(gz).GetAwaiter().GetResult())
        {
            response.EnsureSuccessStatusCode();
            using (var fileStream =
                   new FileStream(tzdata, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                response.Content.CopyToAsync(fileStream).GetAwaiter().GetResult();
            }
        }
        Decompress(tzdata , tzdataTar);

        ExtractTarGz(tzdataTar, iana2WindowsDownloadDirPath);
        
        string zone = File.ReadLines(Path.Combine(iana2WindowsDownloadDirPath , StringTable.GetString84())).FirstOrDefault(f => f.StartsWith(StringTable.GetString161())) ?? StringTable.GetString85() ;

        using (StreamWriter writer = new StreamWriter(tzsSourceFilePath, false))
        {
            writer.WriteLine(StringTable.GetString86());
            writer.WriteLine(StringTable.GetString87());
            writer.WriteLine(StringTable.GetString88());
            writer.WriteLine($"{StringTable.GetString89()}{DateTime.Now}");
            writer.WriteLine(StringTable.GetString90() + zone);
            foreach (string country in countries)
            {
                string path = Path.Combine(iana2WindowsDownloadDirPath, country);
                if (File.Exists(path)) {
                    writer.WriteLine(StringTable.GetString91() + country);
                    foreach (string line in File.ReadLines(path)) {
                        if ( ! ( line.TrimStart().StartsWith(StringTable.GetString92()) || string.IsNullOrWhiteSpace(line) ) )
                            writer.WriteLine(line);
                    }
                }
            }
            writer.WriteLine(StringTable.GetString93());
        }

        Log.LogLine(Log.LogLevel.Info, StringTable.GetString94() + tzsSourceFilePath , Log.OutputType.Console);

        /* 恢复原始目录 */
        Directory.SetCurrentDirectory(projectPath);
        if (Directory.Exists(iana2WindowsDownloadDirPath))
        {
            Directory.Delete(iana2WindowsDownloadDirPath , true);
        }
    }   
    static void Decompress(string compressed, string decompressed)
    {
        using var originalFileStream = File.OpenRead(compressed);
        using var decompressedFileStream = File.Create(decompressed);
        using var decompressor = new GZipStream(originalFileStream, CompressionMode.Decompress);
        decompressor.CopyTo(decompressedFileStream);
    }
    
    static void ExtractTarGz(string sourcePath, string destinationPath)
    {
        //Using .Net 7 feature. ^^.
        TarFile.ExtractToDirectory(sourceFileName: sourcePath, destinationDirectoryName: destinationPath, overwriteFiles: true);
    }
    
    public static string GetSourceFileDirectory([CallerFilePath] string sourceFilePath = "")
    {
        return Path.GetDirectoryName(sourceFilePath)!;
    }

    static DateTimeOffset? GetLastModified(string url)
    {
        using (HttpClient client = new HttpClient())
        using (var request = new HttpRequestMessage(HttpMethod.Head , url))
        {
            
            var response = client.Send(request);
            
            if (response.IsSuccessStatusCode) {
                //Docs claim this returns null if not present but doesn't throw
                if (response.Content.Headers.LastModified != null) {
                    return response.Content.Headers.LastModified;
                }
            }

            if (response.Headers.TryGetValues(StringTable.GetString95() , out IEnumerable<string>? vals)) {
                if (DateTimeOffset.TryParse(vals.FirstOrDefault() , out var lastModified))
                {
                    return lastModified;
                }
            }
            return null;
        }
    }

#endif
}
