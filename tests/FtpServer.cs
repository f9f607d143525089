/*
 * Provides two FTP servers for the tests. FtpServer runs vsftpd with a config it writes into a
 * temp folder, waits until the control port accepts connections, and kills the process on Dispose.
 * PiecewiseFtpServer runs in-process, accepts one connection, and sends scripted replies in timed
 * pieces from a background thread started by its constructor, so Port can be read at once. Ports
 * come from binding briefly to port 0.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Debian's vsftpd on 127.0.0.1, started for the FTP tests with a configuration and folder of
/// their own (anonymous login with a password; other users are refused) and stopped after them.
/// Files land in Root/pub, the folder the client starts in.
/// </summary>
public sealed class FtpServer : IDisposable
{
    /// <summary>
    /// Used as anon_root, so the client sees Root/pub as /pub.
    /// </summary>
    public readonly string Root = Path.Combine(Path.GetTempPath(), "ftp-tests-" + Guid.NewGuid().ToString("N"));
    public readonly int Port;
    private readonly Process server;

    public FtpServer()
    {
        Directory.CreateDirectory(Path.Combine(Root, "pub"));
        // Gives the ftp account ownership of pub, the account vsftpd runs anonymous sessions as,
        // so uploads, mkdir, rename and delete can write there.
        Process.Start("chown", "ftp \"" + Path.Combine(Root, "pub") + "\"").WaitForExit();
        Port = FreePort();
        // pasv_min_port and pasv_max_port are both set to this value, so every passive data
        // connection uses this single port.
        int passive = FreePort();
        string config = Path.Combine(Root, "vsftpd.conf");
        // The empty last entry ends the file with a newline. background=NO keeps vsftpd in the
        // foreground, so the started Process is the server itself and Kill stops it.
        File.WriteAllText(config, string.Join("\n", new[] {
            "listen=YES", "listen_ipv6=NO", "background=NO", "listen_address=127.0.0.1", "listen_port=" + Port,
            "anonymous_enable=YES", "local_enable=NO", "write_enable=YES", "anon_upload_enable=YES",
            "anon_mkdir_write_enable=YES", "anon_other_write_enable=YES", "anon_umask=022", "anon_root=" + Root,
            "no_anon_password=NO", "pasv_enable=YES", "pasv_address=127.0.0.1",
            "pasv_min_port=" + passive, "pasv_max_port=" + passive, "seccomp_sandbox=NO", "isolate=NO",
            "isolate_network=NO", "secure_chroot_dir=" + Root, "xferlog_enable=NO", "" }));
        server = Process.Start(new ProcessStartInfo("/usr/sbin/vsftpd", "\"" + config + "\"") { UseShellExecute = false });
        // Tries up to 100 times, 50 ms apart (about 5 seconds). The first successful connect
        // returns from the constructor, and if none succeeds the constructor throws.
        for (int i = 0; i < 100; i++)
        {
            try
            {
                using (TcpClient probe = new TcpClient("127.0.0.1", Port))
                    return;
            }
            catch (SocketException)
            {
                Thread.Sleep(50);
            }
        }
        throw new InvalidOperationException("vsftpd did not start on port " + Port);
    }

    private static int FreePort()
    {
        // Port 0 lets the OS choose a free port, which is read after Start and released by Stop.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        // Kills only a process still running. WaitForExit makes sure it is gone, and its ports are
        // released, before Dispose returns.
        if (!server.HasExited)
            server.Kill();
        server.WaitForExit();
    }
}

/// <summary>
/// A one-connection FTP server on 127.0.0.1 that sends its greeting and a listing in the pieces
/// given, a short pause before each, so that the client receives them separately. It answers
/// PASV, NLST and QUIT, and any other command with 230.
/// </summary>
public sealed class PiecewiseFtpServer
{
    private readonly TcpListener control = new TcpListener(IPAddress.Loopback, 0);
    /// <summary>
    /// Both listeners take OS-chosen ports. The data listener's port is what the PASV reply
    /// announces.
    /// </summary>
    private readonly TcpListener data = new TcpListener(IPAddress.Loopback, 0);
    private readonly string[] greeting, listing;

    public PiecewiseFtpServer(string[] greeting, string[] listing)
    {
        this.greeting = greeting;
        this.listing = listing;
        control.Start();
        data.Start();
        Thread thread = new Thread(Serve);
        thread.IsBackground = true;
        thread.Start();
    }

    public int Port
    {
        get { return ((IPEndPoint)control.LocalEndpoint).Port; }
    }

    private static void Send(Socket socket, params string[] pieces)
    {
        foreach (string piece in pieces)
        {
            // The 100 ms pause before each piece is meant to make the client receive each piece in
            // a separate read.
            Thread.Sleep(100);
            socket.Send(System.Text.Encoding.ASCII.GetBytes(piece));
        }
    }

    private void Serve()
    {
        using (Socket client = control.AcceptSocket())
        {
            Send(client, greeting);
            StreamReader commands = new StreamReader(new NetworkStream(client), System.Text.Encoding.ASCII);
            // ReadLine strips the CRLF, so commands compare exactly, and a null return when the
            // client closes ends the loop.
            for (string command; (command = commands.ReadLine()) != null; )
            {
                if (command == "PASV")
                {
                    int port = ((IPEndPoint)data.LocalEndpoint).Port;
                    // Splits the port into high and low bytes. For example, 40000 becomes
                    // "156,64", because 156*256+64 = 40000.
                    Send(client, "227 Entering Passive Mode (127,0,0,1," + (port >> 8) + "," + (port & 255) + ")\r\n");
                }
                else if (command.StartsWith("NLST"))
                {
                    Send(client, "150 Here comes the listing\r\n");
                    // Blocks until the client opens the data connection it was told about in the
                    // PASV reply.
                    using (Socket listingSocket = data.AcceptSocket())
                    {
                        // A client closing the data connection early only ends the listing; 226 is
                        // still sent.
                        try { Send(listingSocket, listing); }
                        catch (SocketException) { }
                    }
                    Send(client, "226 Listing sent\r\n");
                }
                else if (command == "QUIT")
                {
                    Send(client, "221 Goodbye\r\n");
                    return;
                }
                else
                    Send(client, "230 Logged in\r\n");
            }
        }
    }
}
