/*
 * Runs FTPClient against a vsftpd process that all tests in the class share through IClassFixture.
 * Each test logs in to pub and checks results both through the client and directly on disk under
 * server.Root. One test uses PiecewiseFtpServer instead, to show that replies split over several
 * reads are joined. The tests cover upload, download, resuming in both directions, rename,
 * directories, and refused logins and commands surfacing as IOException.
 */
using System;
using System.IO;
using System.Linq;
using ALVORIA.TI.TAPI2CallOut;
using Xunit;

/// <summary>FTPClient against the loopback vsftpd of FtpServer.</summary>
public class FtpClientTests : IClassFixture<FtpServer>
{
    private readonly FtpServer server;
    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets its own local folder.
    /// </summary>
    private readonly string local = Path.Combine(Path.GetTempPath(), "ftp-local-" + Guid.NewGuid().ToString("N"));

    public FtpClientTests(FtpServer server)
    {
        this.server = server;
        Directory.CreateDirectory(local);
    }

    /// <summary>
    /// RemoteUser and RemotePass are left at the client's defaults, which the server accepts.
    /// RefusedLoginRaisesIOException sets them and is refused.
    /// </summary>
    private FTPClient Connect()
    {
        FTPClient client = new FTPClient();
        client.RemoteHost = "127.0.0.1";
        client.RemotePort = server.Port;
        client.RemotePath = "pub";
        client.Login();
        return client;
    }

    private string LocalFile(string name, string content)
    {
        string path = Path.Combine(local, name);
        File.WriteAllText(path, content);
        return path;
    }

    private string[] List(FTPClient client)
    {
        // Listing lines are trimmed and blank ones dropped, so Contains and Equal compare bare
        // file names.
        return client.GetFileList("").Select(line => line.Trim()).Where(line => line.Length > 0).ToArray();
    }

    [Fact]
    public void UploadListSizeDownloadAndDelete()
    {
        FTPClient client = Connect();
        // "0891234;0301111" is 15 characters, and binary mode keeps the remote size equal to the
        // bytes written.
        client.SetBinaryMode(true);
        client.Upload(LocalFile("calls.txt", "0891234;0301111"));
        Assert.Contains("calls.txt", List(client));
        Assert.Equal(15, client.GetFileSize("calls.txt"));

        // The local file starts longer than the remote one. Download must replace it, or the tail
        // of the old text would remain.
        string copy = LocalFile("copy.txt", "an older local file, longer than the remote one");
        client.Download("calls.txt", copy);
        Assert.Equal("0891234;0301111", File.ReadAllText(copy));

        client.DeleteRemoteFile("calls.txt");
        Assert.DoesNotContain("calls.txt", List(client));
        client.CloseConnection();
    }

    [Fact]
    public void UploadContentWritesTheString()
    {
        FTPClient client = Connect();
        string content = new string('x', 1300);
        client.UploadContent(content, "content.txt", false);
        // The written file is read straight from the server's folder, so what is checked is what
        // reached the disk.
        Assert.Equal(content, File.ReadAllText(Path.Combine(server.Root, "pub", "content.txt")));

        // A resumed upload sends what follows the remote file's length.
        client.UploadContent("0891234;", "resumed.txt", false);
        // The remote file already holds the 8 characters "0891234;", so only "0301111" is sent,
        // and the file ends up as the full string.
        client.UploadContent("0891234;0301111", "resumed.txt", true);
        Assert.Equal("0891234;0301111", File.ReadAllText(Path.Combine(server.Root, "pub", "resumed.txt")));
        client.CloseConnection();
    }

    [Fact]
    public void DownloadResumesAfterAPartialLocalFile()
    {
        File.WriteAllText(Path.Combine(server.Root, "pub", "resume.txt"), "0123456789");
        string partial = LocalFile("resume.txt", "0123");
        FTPClient client = Connect();
        // The remote file has 10 bytes and the local one 4 ("0123"). Resuming from offset 4
        // appends "456789".
        client.Download("resume.txt", partial, true);
        Assert.Equal("0123456789", File.ReadAllText(partial));
        client.CloseConnection();
    }

    [Fact]
    public void RenameRemoteFile()
    {
        File.WriteAllText(Path.Combine(server.Root, "pub", "old.txt"), "data");
        FTPClient client = Connect();
        client.RenameRemoteFile("old.txt", "new.txt");
        string[] names = List(client);
        Assert.Contains("new.txt", names);
        Assert.DoesNotContain("old.txt", names);
        client.CloseConnection();
    }

    [Fact]
    public void CreateChangeIntoAndRemoveDirectory()
    {
        FTPClient client = Connect();
        client.CreateDirectory("reports");
        client.ChangeDirectory("reports");
        client.UploadContent("inside", "inside.txt", false);
        Assert.True(File.Exists(Path.Combine(server.Root, "pub", "reports", "inside.txt")));
        client.DeleteRemoteFile("inside.txt");
        // "/pub" is absolute because the server root is Root. Moving back out of reports lets
        // RemoveDirectory delete it.
        client.ChangeDirectory("/pub");
        client.RemoveDirectory("reports");
        Assert.False(Directory.Exists(Path.Combine(server.Root, "pub", "reports")));
        client.CloseConnection();
    }

    [Fact]
    public void MultiLineGreetingAndListingInSeveralPiecesAreReadWhole()
    {
        PiecewiseFtpServer piecewise = new PiecewiseFtpServer(
            new[] { "220-Welcome to the\r\n", "220-call lists\r\n", "220 Ready\r\n" },
            new[] { "calls.txt\r\n", "numbers.txt\r\n" });
        FTPClient client = new FTPClient();
        client.RemoteHost = "127.0.0.1";
        client.RemotePort = piecewise.Port;
        // Runs in a task with a 5-second limit. A client that keeps waiting for more greeting then
        // fails the test instead of hanging it.
        Assert.True(System.Threading.Tasks.Task.Run(() => client.Login()).Wait(5000), "Login did not return");
        Assert.Equal(new[] { "calls.txt", "numbers.txt" }, List(client));
        client.CloseConnection();
    }

    [Fact]
    public void RefusedLoginRaisesIOException()
    {
        FTPClient client = new FTPClient();
        client.RemoteHost = "127.0.0.1";
        client.RemotePort = server.Port;
        // The server has local_enable=NO, so a named user is refused, and the message must mention
        // anonymous.
        client.RemoteUser = "someone";
        client.RemotePass = "secret";
        IOException refused = Assert.Throws<IOException>(() => client.Login());
        Assert.Contains("anonymous", refused.Message);
    }

    [Fact]
    public void RefusedCommandRaisesIOExceptionWithTheServersText()
    {
        FTPClient client = Connect();
        IOException refused = Assert.Throws<IOException>(() => client.DeleteRemoteFile("missing.txt"));
        // The exception carries the server's text without the reply code, and Trim removes any
        // trailing line end.
        Assert.Equal("Delete operation failed.", refused.Message.Trim());
        client.CloseConnection();
    }
}
