using System;
using System.IO;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace ALVORIA.TI.TAPI2CallOut {
	#region FTP Client Class
	/// <summary>
	/// Holds one control connection and opens a new passive-mode data connection for each listing
	/// or transfer. Public operations log in first when not logged in.
	/// </summary>
	public class FTPClient {
		public FTPClient() {
			// A remotePath of "." makes Login skip the CWD step, because ChangeDirectory returns
			// at once for ".".
			remoteHost = "203.0.113.10"; remotePath = "."; remoteUser = "anonymous";
			remotePass = "anonymous@ftp.example"; remotePort = 21; debug = false; loggedIn = false;
		}
		// Gets or sets a value indicating remote server
		public string RemoteHost { 
			set { remoteHost = value; }
			get { return remoteHost; } }

		// Gets or sets a value indicating the remote port number
		public int RemotePort { 
			set { remotePort = value; }
			get { return remotePort; } }

		// Gets or sets the remote path
		public string RemotePath { 
			set { remotePath = value; }
			get { return remotePath; } }

		// Gets or sets a value indicating the remote user name
		public string RemoteUser { 
			set { remoteUser = value; }
			get { return remoteUser; } }

		// Gets or sets a value indicating the remote user's password
		public string RemotePass { 
			set { remotePass = value; }
			get { return remotePass; } }

		// Gets the remote file list
		public string[] GetFileList(String mask) {
			// Login to the remote server if not already done
			if(!loggedIn) Login();

			// Create a data socket
			Socket cSocket = CreateDataSocket();

			// Retrieves the file listing from the remote server
			SendCommand("NLST " + mask);

			// Check to see if opening the data connection failed
			if(!(retValue == 150 || retValue == 125)) {
				cSocket.Close();
				throw new IOException(reply.Substring(4));
			}

			// Clear the field before appending the listing, since ReadLine also accumulates into
			// it.
			mes = "";
  
			int bytes;
			// Read data bytes (the file list) from the data socket
			do {
				// Get bytes from the data socket
				bytes = cSocket.Receive(buffer, buffer.Length, 0);
				// Append data to local variable
				mes += ASCII.GetString(buffer, 0, bytes);
				// The server closes the data connection after the last byte of the listing.
			} while (bytes > 0);
  
			// Parse the file list
			string[] mess = mes.Split((char) 10);
			// Close the data socket if it's still open
			cSocket.Close();
  
			// If reply code is not 226 then we're encountering an error
			if(ReadReply() != 226) throw new IOException(reply.Substring(4));
			// The listing is split on '\n' only, so lines ending in "\r\n" keep a trailing '\r'. A
			// listing that ends with a newline also yields a final empty element.
			return mess;
		}

		// Gets the remote file size
		public long GetFileSize(String fileName) {
			// Login to the remote server if not already done
			if(!loggedIn) Login();
			// A reply such as "213 1048576" gives 1048576, the text after the three-digit code and
			// its space.
			long sizeRead = 0;
			// Request the file size
			// If reply code is not 213 then we're encountering an error
			if(SendCommand("SIZE " + fileName) == 213) 
				// Parse size from reply string
				sizeRead = long.Parse(reply.Substring(4)); 
			else
				// Raise an exception with the appropriate reply string
				throw new IOException(reply.Substring(4));
			return sizeRead;
		}

		// Logs in to the remote server
		public void Login() {
			
			// Create a socket object and connect to the server
			clientSocket = new Socket(AddressFamily.InterNetwork, 
				SocketType.Stream, ProtocolType.Tcp);
			// Only the first resolved address is used, and the socket is IPv4 only.
			IPEndPoint ep = new IPEndPoint(Dns.Resolve(remoteHost).AddressList[0], remotePort);

			try{
				clientSocket.Connect(ep);
			} catch(Exception ){
				CleanUp();
				throw new IOException("Couldn't connect to remote server");
			}

			// Wait for remote server's Welcome messages. If reply code is not 220 then
			// we're encountering an error
			ReadReply();
			// A server that does not greet with 220 gets QUIT, and its socket is released before
			// the throw.
			if(retValue != 220) {
				string greeting = reply;
				CloseConnection();
				throw new IOException(greeting.Substring(4));
			}

			// Get the remote user name and available options based on server reply code
			int replyCode = SendCommand("USER " + remoteUser);
			
			// User name accepted and password needed
			if(!(replyCode == 331 || replyCode == 230)) {
				// Clean up while raising an exception with appropriate message
				CleanUp();
				throw new IOException(reply.Substring(4));
			}
  
			// A 230 after USER means no password is needed. After PASS, both 230 and 202 count as
			// logged in.
			if(replyCode != 230) {
				// Send password if the server requires it
				// If reply code is not 230 then something is wrong
				replyCode = SendCommand("PASS " + remotePass);
				if(!(replyCode == 230 || replyCode == 202)) {
					CleanUp();
					throw new IOException(reply.Substring(4));
				}
			} 
			// Set before ChangeDirectory, because ChangeDirectory calls Login when loggedIn is
			// false and would otherwise re-enter it.
			loggedIn = true;
			// Position at the specified folder on the server
			ChangeDirectory(remotePath);
		}
		// Sets the file transfer mode to Binary (true) or Ascii (false)
		public void SetBinaryMode(bool mode) { 
			// ASCII is the default. Any reply other than 200 leaves the previous type in effect
			// and throws.
			string sFlag = "TYPE A";
			if(mode == true) sFlag = "TYPE I";
			if(SendCommand(sFlag) != 200)
				throw new IOException(reply.Substring(4));
		}

		// Downloads a remote file
		public void Download(String remFileName) {
			// An empty local name means the remote name is reused as the local path.
			Download(remFileName, "", false);
		}
		// Downloads a remote file with option to resume
		public void Download(String remFileName, bool resume) {
			Download(remFileName, "", resume);
		}
		// Downloads a remote file, optionally specifying a local file name
		public void Download(String remFileName, String locFileName) {
			Download(remFileName, locFileName, false);
		}
		// Downloads a remote file, with options for local file name and resume
		public void Download(String remFileName, String locFileName, bool resume)
		{
			// Login to the remote server if not already done
			if(!loggedIn) Login();
			// We can only download files in Binary mode
			SetBinaryMode(true);

			// If no local file name was given then use the remote file name
			if(locFileName.Equals(""))
				locFileName = remFileName;

			// Create the local file if it doesn't exist yet
			if(!File.Exists(locFileName)) {
				// Create an empty file so the FileMode.Open below finds it; Open throws when the
				// file is missing.
				Stream st = File.Create(locFileName);
				st.Close();
			}
			// Open a file stream for writing
			FileStream output = new FileStream(locFileName, FileMode.Open);

			// Create a data socket
			Socket cSocket = CreateDataSocket();

			// Skip the amount of the data that has already been received
			long offset = 0;
			// The resume point is the current local length. REST must precede RETR, and any reply
			// but 350 restarts from byte 0.
			if(resume) {
				// Set the resume point to the end of the local file
				offset = output.Length;
				// If the local file size is greater than zero (i.e. has some data)
				// then send the restart command. If reply code is not 350 then 
				// the resume point is wiped to start from the beginning.
				if(offset > 0 && SendCommand("REST " + offset) != 350)
					offset = 0;

				// The resume point is the last byte received
				if(offset > 0) {
					// FileMode.Open starts writing at position 0, so seek to the end to append
					// after the bytes already present.
					output.Seek(offset, SeekOrigin.Begin);
				}
			}

			// Send the retrieve file command. If reply code is not 150 or 125,
			// raise an exception with the reply string.
			if(!((retValue = SendCommand("RETR " + remFileName)) == 150 
				|| retValue == 125)) {
				output.Close();
				cSocket.Close();
				throw new IOException(reply.Substring(4));
			}
			// Without a resume point the whole file comes again, so older local bytes go.
			if(offset == 0) output.SetLength(0);

			// Receive data bytes from the data socket
			do {
				// Get bytes from the data socket
				bytes = cSocket.Receive(buffer, buffer.Length, 0);
				// Write bytes to local file
				output.Write(buffer, 0, bytes);
				// loop while there are more bytes to be received
			} while (bytes > 0);

			// Close the local file
			output.Close();

			// Close the data socket if it's still open
			if(cSocket.Connected) cSocket.Close();
			// Read reply from server
			int vl = ReadReply();
			// Both 226 and 250 count as a completed transfer.
			switch(vl) {
				case 226:
					break;
				case 250:
					break;
				default:
					throw new IOException(reply.Substring(4));
			}
		}

		// Uploads a local file
		public void Upload(string fileName) {
			Upload(fileName, false);
		}
		// Uploads a local file, with resume option
		public void Upload(string fileName, bool resume)
		{			
			// Login to the remote server if not already done
			if(!loggedIn) Login();
			// Create a data socket
			Socket cSocket = CreateDataSocket();
			// The offset stays 0 unless resume is requested and the remote size can be read.
			long offset = 0;
			// Resume upload is requested then retrieve the size of the remote file
			if(resume) {
				// Transfer must be in Binary mode to find its size
				try { 
					SetBinaryMode(true);
					// Any failure reading the remote size, including a non-213 reply, falls back
					// to a full upload.
					offset = GetFileSize(Path.GetFileName(fileName));
				} catch(Exception) { offset = 0; }
			}
			// REST must come before STOR. A reply other than 350 sends the whole file from the
			// start.
			if(offset > 0) {
				SendCommand("REST " + offset);
				// Seek reply code is not 350. In that case set offset to zero and
				// reupload the entire file
				if(retValue != 350) offset = 0;
			}
			// Signal the server that it's about to receive a file
			SendCommand("STOR " + Path.GetFileName(fileName));

			// If reply code is neither 125 nor 150 raise a file transfer error
			if(!((retValue == 125) || (retValue == 150))) 
				throw new IOException(reply.Substring(4));
			// Open the local file for reading
			FileStream input = new FileStream(fileName, FileMode.Open);
			// Seek to the resumption point if resume is requested
			if(offset != 0) input.Seek(offset, SeekOrigin.Begin);

			// Send data bytes to the data socket until there's none left
			while((bytes = input.Read(buffer, 0, buffer.Length)) > 0)
				cSocket.Send(buffer, bytes, 0);
			// Close the local file
			input.Close();
			// Close the data socket if it's still open
			if(cSocket.Connected) cSocket.Close();
			// In stream mode, closing the data socket marks the end of the file. The server sends
			// its 226 or 250 only after that.
			ReadReply();
			// If file transfer went OK
			if(!(retValue == 226 || retValue == 250))
				// Raise an exception
				throw new IOException(reply.Substring(4));
		}

		// Uploads a local file
		public void UploadContent(String content, string fileName, bool resume)
		{			
			// Login to the remote server if not already done
			if(!loggedIn) Login();
			// Create a data socket
			Socket cSocket = CreateDataSocket();
			long offset = 0;
			// Resume upload is requested then retrieve the size of the remote file
			if(resume) {
				// Transfer must be in Binary mode to find its size
				try { 
					SetBinaryMode(true);
					offset = GetFileSize(fileName);
				} catch(Exception ) { offset = 0; }
			}
			if(offset > 0) {
				SendCommand("REST " + offset);
				// Seek reply code is not 350. In that case set offset to zero and
				// reupload the entire file
				if(retValue != 350) offset = 0;
			}
			// Signal the server that it's about to receive a file
			SendCommand("STOR " + fileName);

			// If reply code is neither 125 nor 150 raise a file transfer error
			if(!((retValue == 125) || (retValue == 150))) 
				throw new IOException(reply.Substring(4));
			String newContent = content;
			// Sends the string in slices of at most BLOCK_SIZE characters. For example, 1300
			// characters go out as 512, 512 and 276.
			while (offset < newContent.Length) {
                bytes = (newContent.Length - (int)offset);
				if (bytes > FTPClient.BLOCK_SIZE)
                    bytes = FTPClient.BLOCK_SIZE;

				String segment = newContent.Substring((int)offset, bytes);
				offset += bytes;
				// ASCII gives one byte per character, so the array length equals bytes. Characters
				// outside ASCII are sent as '?'.
				byte[] buffer =	FTPClient.StringToByteArray(segment);
				cSocket.Send(buffer, bytes, 0);
			}
			// Close the data socket if it's still open
			if(cSocket.Connected) cSocket.Close();
			// The completion reply follows the data socket close, as in Upload.
			ReadReply();
			// If file transfer went OK
			if(!(retValue == 226 || retValue == 250))
				// Raise an exception
				throw new IOException(reply.Substring(4));
		}
		// Deletes a remote file given its name
		public void DeleteRemoteFile(string fileName) {
			// Login to the remote server if not already done
			if(!loggedIn) Login();
			// If not reply code is not 250 then the file deletion failed and
			// raise an exception
			if((SendCommand("DELE " + fileName)) != 250)
				throw new IOException(reply.Substring(4));
		}
		// Renames a remote file
		public void RenameRemoteFile(string oldFileName, string newFileName) {
			// Login to the remote server if not already done
			if(!loggedIn) Login();
			// Rename the remote file. If reply code is not 350, raise an exception
			if((SendCommand("RNFR " + oldFileName)) != 350)
				throw new IOException(reply.Substring(4));
			// Send the new name for the old remote file. If not reply code 250
			// then raise a rename exception
			if((SendCommand("RNTO " + newFileName)) != 250)
				throw new IOException(reply.Substring(4));		
		}
		// Create a remote directory
		public void CreateDirectory(string dirName) {
			// Login to the remote server if not already done
			if(!loggedIn) Login();
			// Create the directory. If not reply code is 257 then
			// raise an exception
			int replyCode = SendCommand("MKD " + dirName);
			// Both 257 and 250 are accepted as success for MKD.
			if(replyCode != 257 && replyCode != 250)
				throw new IOException(reply.Substring(4));			
		}
		// Remove a remote directory
		public void RemoveDirectory(string dirName) {
			// Login to the remote server if not already done
			if(!loggedIn) Login();
			// Remove the directory. If file transfer went OK
			if((SendCommand("RMD " + dirName)) != 250)
				throw new IOException(reply.Substring(4));	
		}
		// Change to a remote directory
		public void ChangeDirectory(string dirName) {
			// Return if no directory name was given
			if(dirName.Equals(".")) return;
			// Login to the remote server if not already done
			if(!loggedIn) Login();
			// Change to the remote directory. If reply code is not 250
			// then raise an exception
			if((SendCommand("CWD " + dirName)) != 250)
				throw new IOException(reply.Substring(4));	
			// Record the current path pointed at the remote server
			remotePath = dirName;
		}
		// Close a remote connection
		public void CloseConnection() {
			// QUIT is sent only while a control socket exists.
			if(clientSocket != null) SendCommand("QUIT");
			// Clears loggedIn, so the next public call logs in again on a new socket.
			CleanUp();
		}

		// Gets or sets the debug mode
		public bool DebugMode {
			set { debug = value; }
			get { return debug; }
		}

		///////////// Private Methods //////////////////////
		// Get the reply from the server
		private int ReadReply() {
			// Cleared because ReadLine appends to this field.
			mes = "";
			reply = ReadLine();
			// The first three characters are the reply code. For "227 Entering Passive Mode (...)"
			// this gives 227, and Substring(4) elsewhere is the text after it.
			retValue = int.Parse(reply.Substring(0, 3));
			return retValue;
		}
		// Clean up and release socket
		private void CleanUp() {
			if(clientSocket != null) {clientSocket.Close(); clientSocket = null;}
			loggedIn = false;
		}
		// Reads a line of response from the server
		private string ReadLine() {
			// Reading stops after the first receive that fills less than the whole buffer.
			do{
				// Append data to a local string variable
				bytes = clientSocket.Receive(buffer, buffer.Length, 0);
				mes += ASCII.GetString(buffer, 0, bytes);
				// loop until data stream is less than response buffer size
			} while (bytes >= buffer.Length);
  
			// Split response string at new line character
			char[] seperator = {'\n'};
			string[] mess = mes.Split(seperator);

			// For "220-Hello\r\n220 Ready\r\n", splitting on '\n' gives ["220-Hello\r", "220
			// Ready\r", ""], and the second-last element is the final line.
			if(mes.Length > 2)
				// Second-last array element will contain the response string
				mes = mess[mess.Length - 2];
			else
				// First array element contains a single line of response string
				mes = mess[0];

			// Read the line sent from the remote server if not end of the server Greeting messages
			// A continuation line: keep only what follows the last line break, the start of the
			// next line, and read on.
			if(!mes.Substring(3, 1).Equals(" ")) {
				mes = mess[mess.Length - 1];
				return ReadLine();
			}

			// Reached only when the fourth character is a space. A '-' there marks a continuation
			// line of a multi-line reply, which triggers another read.
			return mes;
		}
  
		// Sends a command to the remote FTP server
		private int SendCommand(String command)
		{			
			// Commands must end with CRLF.
			byte[] cmdBytes = Encoding.ASCII.GetBytes((command + "\r\n").ToCharArray());
			clientSocket.Send(cmdBytes, cmdBytes.Length, 0);
			return ReadReply();
		}
  
		// Creates a new socket for data transfer
		private Socket CreateDataSocket()
		{		
			// Passive mode: the server opens a port, and its 227 reply carries
			// "(h1,h2,h3,h4,p1,p2)".
			SendCommand("PASV");
			if(retValue != 227)
				throw new IOException(reply.Substring(4));
			int index1 = reply.IndexOf('(');
			int index2 = reply.IndexOf(')');
			// The text between the parentheses, for example "192,0,2,5,19,137".
			string ipData = reply.Substring(index1+1, index2-index1-1);
			int[] parts = new int[6];

			int len = ipData.Length;
			int partCount = 0;
			string buf = "";

			// Digits build the current number, and a comma or the last character stores it. Any
			// other character rejects the reply.
			for (int i = 0; i < len && partCount <= 6; i++) {
				char ch = char.Parse(ipData.Substring(i, 1));
				if (char.IsDigit(ch))
					buf += ch;
				else if (ch != ',')
					throw new IOException("Malformed PASV reply: " + 
						reply);

				if (ch == ',' || i + 1 == len) {
					try {
						parts[partCount++] = int.Parse(buf);
						buf = "";
					} catch (Exception) {
						throw new IOException("Malformed PASV reply: " + 
							reply);
					}
				}
			}

            // The port is p1*256+p2. For 19 and 137 that is 4864+137 = 5001.
            int port = (parts[4] << 8) + parts[5];

			Socket s = new Socket(AddressFamily.InterNetwork, 
				SocketType.Stream, ProtocolType.Tcp);
			// Data connections go to the host of the control connection
			IPEndPoint ep = new IPEndPoint(((IPEndPoint)clientSocket.RemoteEndPoint).Address, port);
			
			try {
				s.Connect(ep);
			}
			catch(Exception ) {
				throw new IOException("Can't connect to remote server");
			}
			return s;		
		}

		/// <summary>
		/// Uses ASCII encoding, so characters outside ASCII become '?'.
		/// </summary>
		public static byte[] StringToByteArray(string str)
		{
			System.Text.ASCIIEncoding  encoding=new System.Text.ASCIIEncoding();
			return encoding.GetBytes(str);
		}

		/////// Private data members //////////////////
		// Remote host information
		private Encoding ASCII = Encoding.ASCII;
		/// <summary>
		/// BLOCK_SIZE is static, so it is already 512 when this instance initializer runs. The
		/// buffer therefore holds 512 bytes.
		/// </summary>
		private byte[] buffer = new Byte[BLOCK_SIZE];
		private static int BLOCK_SIZE = 512;
		private string remoteHost, remotePath, remoteUser, remotePass, mes;
		private int remotePort, bytes;
		// Socket connection
		private Socket clientSocket;
		/// <summary>
		/// retValue and reply always hold the most recent server reply, which callers inspect right
		/// after each SendCommand. Commands must therefore be issued one at a time.
		/// </summary>
		private int retValue; private bool debug, loggedIn; private string reply;
	}
	#endregion
}
