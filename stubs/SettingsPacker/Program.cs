// Stands in for SettingsPacker.exe, the author's external program that SxBinary's Settings dialog
// runs to export and import its settings folder:
//   SettingsPacker pack <product> "<settings folder>" "<file>"
//   SettingsPacker unpack <product> "<file>" "<settings folder>"
// The file is a zip archive of the folder whose comment is the product code; unpack refuses an
// archive made for another product. Exit code 0 on success, 1 on failure.
using System.IO.Compression;

try
{
    if (args.Length == 4 && args[0] == "pack")
    {
        File.Delete(args[3]);
        ZipFile.CreateFromDirectory(args[2], args[3]);
        using var archive = ZipFile.Open(args[3], ZipArchiveMode.Update);
        archive.Comment = args[1];
        return 0;
    }
    if (args.Length == 4 && args[0] == "unpack")
    {
        using var archive = ZipFile.OpenRead(args[2]);
        if (archive.Comment != args[1])
            return 1;
        archive.ExtractToDirectory(args[3], true);
        return 0;
    }
    return 1;
}
catch
{
    return 1;
}
