/*
 * Runs SkyDrive.exe under mono as a child process and checks its replies against an in-process
 * CloudService. Run builds the command line, points HOME at a per-test folder and splits standard
 * output into lines of the form "code payload". Upload, Entries and Id build on Run: they write a
 * local file, turn Browse entry lines into field maps, and look up a FileID by name. Most tests
 * call Login first, since the other commands reply 0 without the token that Login keeps in home.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using SkyDriveService;
using Xunit;

// Runs SkyDrive.exe as its host does, against the stand-in service, and reads the replies that reach
// the host's window. Each test has a service and a home (where the kept token lives) of its own.
public class SkyDriveTests : IDisposable
{
    /// <summary>
    /// The name given here is what Login replies as the account name.
    /// </summary>
    readonly CloudService service = new CloudService("Ada");
    /// <summary>
    /// A fresh folder per test stops the token kept by one test from reaching another.
    /// </summary>
    readonly string home = Path.Combine(Path.GetTempPath(), "skydrive-" + Guid.NewGuid().ToString("N"));

    public SkyDriveTests()
    {
        Directory.CreateDirectory(home);
        // Started here so the service is up before any test runs a command.
        service.Start();
    }

    public void Dispose()
    {
        service.Stop();
        // The recursive delete also removes the kept token and every local file written by Local.
        Directory.Delete(home, true);
    }

    string[] Run(string command, string parameter = null)
    {
        // The parameter is quoted so a path with spaces reaches the exe as one argument; several
        // values inside it are joined with '*'.
        var start = new ProcessStartInfo("mono", "SkyDrive.exe " + command + (parameter == null ? "" : " \"" + parameter + "\""))
        {
            WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            UseShellExecute = false,
            RedirectStandardOutput = true,
        };
        // SkyDrive.exe keeps its token under HOME, so this keeps each test's login in its own
        // folder.
        start.EnvironmentVariables["HOME"] = home;
        using (var process = Process.Start(start))
        {
            // Standard output is read to the end before WaitForExit, so a child that fills the
            // pipe cannot block both processes.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // RemoveEmptyEntries drops the empty piece after the final newline.
            return output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    string Local(string name, byte[] bytes)
    {
        string path = Path.Combine(home, name);
        File.WriteAllBytes(path, bytes);
        return path;
    }

    /// <summary>
    /// For "a.txt" the parameter is "me/skydrive*&lt;home&gt;/a.txt*a.txt": the target folder, the
    /// local path and the remote name.
    /// </summary>
    string[] Upload(string name, byte[] bytes) => Run("Upload", "me/skydrive*" + Local(name, bytes) + "*" + name);

    /// <summary>The entry lines of a Browse or BrowseEX reply, each as its fields by name.</summary>
    List<Dictionary<string, string>> Entries(string command, string folderID) => Run(command, folderID)
        .Where(line => line.Contains("FileID<$> "))
        .Select(line => line.Substring(line.IndexOf(' ') + 1).Split('*').Select(field => field.Split(new[] { "<$> " }, StringSplitOptions.None))
            .ToDictionary(field => field[0], field => field[1]))
        .ToList();

    /// <summary>
    /// Entries drops the reply code and splits on '*' and then '&lt;$&gt; ', so "36865
    /// FileID&lt;$&gt; file.1*FileName&lt;$&gt; a.txt" gives FileID "file.1". Single throws unless
    /// exactly one entry has the name.
    /// </summary>
    string Id(string folderID, string name) => Entries("Browse", folderID).Single(e => e["FileName"] == name)["FileID"];

    [Fact]
    public void LoginRepliesTheAccountNameAndKeepsTheTokenForLaterRuns()
    {
        Assert.Equal(new[] { "36872 Ada" }, Run("Login"));
        // This run does no Login, so its success shows that the token outlived the earlier
        // process.
        Assert.Equal(new[] { "36865 BrowseSize: 0", "36865 1" }, Run("Browse", "me/skydrive"));
    }

    [Fact]
    public void FailuresReplyZero()
    {
        // No Login has run in this home, so there is no token and each command replies 0.
        Assert.Equal(new[] { "36865 0" }, Run("Browse", "me/skydrive"));
        Assert.Equal(new[] { "36867 0" }, Upload("a.txt", new byte[] { 1 }));
        // With the service stopped, even Login fails.
        service.Stop();
        Assert.Equal(new[] { "36872 0" }, Run("Login"));
    }

    [Fact]
    public void UploadPutsTheFileIntoTheFolder()
    {
        Run("Login");
        Assert.Equal(new[] { "36867 1" }, Upload("a.txt", new byte[] { 1, 2, 3 }));
        var entry = Entries("Browse", "me/skydrive").Single();
        Assert.Equal(new[] { "a.txt", "3", "file" }, new[] { entry["FileName"], entry["FileSize"], entry["FileType"] });
    }

    [Fact]
    public void BrowseSendsTheSizeTheEntriesAndTheStatusLast()
    {
        Run("Login");
        Upload("a.txt", new byte[] { 1 });
        Upload("b.txt", new byte[] { 2 });
        string[] replies = Run("Browse", "me/skydrive");
        // The reply has a size line, one line per entry and a status line; replies[2], the b.txt
        // entry, is not checked.
        Assert.Equal(4, replies.Length);
        Assert.Equal("36865 BrowseSize: 2", replies[0]);
        Assert.Matches(@"^36865 FileID<\$> file\.\d+\*FileName<\$> a\.txt\*FileSize<\$> 1\*FileType<\$> file\*FileTime<\$> \S+$", replies[1]);
        Assert.Equal("36865 1", replies[3]);
        // An unknown folder gives only the failure status, with no size line.
        Assert.Equal(new[] { "36865 0" }, Run("Browse", "folder.404"));
    }

    [Fact]
    public void BrowseExGivesThePictureAndSourceLinksOfAPhoto()
    {
        Run("Login");
        byte[] photo = { 0xFF, 0xD8, 0xFF, 0xD9 };
        Upload("p.jpg", photo);
        Assert.Equal("36873 1", Run("BrowseEX", "me/skydrive").Last());
        var entry = Entries("BrowseEX", "me/skydrive").Single();
        Assert.Equal("photo", entry["FileType"]);
        // Both links must serve the uploaded bytes unchanged.
        Assert.Equal(photo, new WebClient().DownloadData(entry["OriginalUrl"]));
        Assert.Equal(photo, new WebClient().DownloadData(entry["ThumbnailUrl"]));
    }

    [Fact]
    public void CreateNewFolderMakesAFolderInItsParent()
    {
        Run("Login");
        Assert.Equal(new[] { "36870 1" }, Run("CreateNewFolder", "Docs*me/skydrive"));
        Assert.Equal("folder", Entries("Browse", "me/skydrive").Single(e => e["FileName"] == "Docs")["FileType"]);
        Assert.Equal(new[] { "36870 0" }, Run("CreateNewFolder", "Docs*folder.404"));
    }

    [Fact]
    public void MoveTakesTheFileIntoTheFolder()
    {
        Run("Login");
        Upload("a.txt", new byte[] { 1 });
        Run("CreateNewFolder", "Docs*me/skydrive");
        string docs = Id("me/skydrive", "Docs");
        // Move takes "<fileID>*<target folderID>".
        Assert.Equal(new[] { "36869 1" }, Run("Move", Id("me/skydrive", "a.txt") + "*" + docs));
        Assert.Equal("a.txt", Entries("Browse", docs).Single()["FileName"]);
        Assert.Equal("Docs", Entries("Browse", "me/skydrive").Single()["FileName"]);
    }

    [Fact]
    public void RenameGivesTheFileItsNewName()
    {
        Run("Login");
        Upload("a.txt", new byte[] { 1 });
        // Rename takes "<fileID>*<new name>".
        Assert.Equal(new[] { "36871 1" }, Run("Rename", Id("me/skydrive", "a.txt") + "*b.txt"));
        Assert.Equal("b.txt", Entries("Browse", "me/skydrive").Single()["FileName"]);
    }

    [Fact]
    public void DownloadWritesTheFileContent()
    {
        Run("Login");
        byte[] content = { 7, 0, 255, 42 };
        Upload("a.bin", content);
        string copy = Path.Combine(home, "copy.bin");
        // Download takes "<fileID>*<local path to write>".
        Assert.Equal(new[] { "36866 1" }, Run("Download", Id("me/skydrive", "a.bin") + "*" + copy));
        Assert.Equal(content, File.ReadAllBytes(copy));
    }

    [Fact]
    public void DeleteRemovesTheFileAndTheLogShowsTheLastStep()
    {
        Run("Login");
        Upload("a.txt", new byte[] { 1 });
        Assert.Equal(new[] { "36868 1" }, Run("Delete", Id("me/skydrive", "a.txt")));
        Assert.Empty(Entries("Browse", "me/skydrive"));
        // The reply to this delete of a missing file is ignored. After many runs the log still
        // holds only its header and one line, so the last step written replaces the earlier ones.
        Run("Delete", "file.404");
        Assert.Equal(new[] { "[SkyDrive]", "SkyDrive.exe=Delete...Done" },
            File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SkyDriveLog.ini")));
    }
}
