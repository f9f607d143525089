/*
 * Provides password-based Rijndael encryption and decryption for byte arrays, Base64 strings and
 * whole files. Each password overload derives its key and IV with PasswordDeriveBytes from the
 * password and one fixed salt, then calls the Key/IV overload or runs its own stream loop.
 * Encrypting and decrypting must therefore use the same password and overload family. The string
 * forms are the ones that can read numbers encrypted elsewhere as UTF-16 Base64 text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ALVORIA.TI.TAPI2CallOut.Cryptographie {
  /// <summary>
  /// Summary description for CryptoService.
  /// </summary>
  public class CryptoService {
    public CryptoService() {
    }

    /// <summary>
    /// Writing through a CryptoStream into a MemoryStream and closing it flushes the final padded
    /// block, so ToArray must come after Close.
    /// </summary>
    public static byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV) { 
      MemoryStream ms = new MemoryStream(); 
      Rijndael alg = Rijndael.Create(); 

      alg.Key = Key; 
      alg.IV = IV; 

      CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write); 
      cs.Write(clearData, 0, clearData.Length); 
      cs.Close(); 

      byte[] encryptedData = ms.ToArray(); 

      return encryptedData; 
    } //

    /// <summary>
    /// Text becomes UTF-16 bytes before encryption and the result becomes Base64, so
    /// Decrypt(string, string) reverses both steps.
    /// </summary>
    public static string Encrypt(string clearText, string Password) { 
      byte[] clearBytes = System.Text.Encoding.Unicode.GetBytes(clearText); 

      byte[] salt = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d};
      
      // The first 32 derived bytes become the key and the next 16 the IV; swapping the order would
      // give different values and break decryption.
      PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, salt); 
      byte[] encryptedData = Encrypt(clearBytes, pdb.GetBytes(32), pdb.GetBytes(16)); 

      return Convert.ToBase64String(encryptedData);
    } //

    public static byte[] Encrypt(byte[] clearData, string Password) { 
      byte[] salt = { 
							0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d}; 

      PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, salt); 

      return Encrypt(clearData, pdb.GetBytes(32), pdb.GetBytes(16)); 
    } //

    /// <summary>
    /// Streams the input file through the encryptor in 4096-byte chunks; closing the CryptoStream
    /// also closes fsOut.
    /// </summary>
    public static void Encrypt(string fileIn, string fileOut, string Password) { 
      FileStream fsIn = new FileStream(fileIn, FileMode.Open, FileAccess.Read); 
      FileStream fsOut = new FileStream(fileOut, FileMode.Create, FileAccess.Write); 

      byte[] salt = { 
							0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d}; 

      PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, salt); 

      Rijndael alg = Rijndael.Create(); 
      alg.Key = pdb.GetBytes(32); 
      alg.IV = pdb.GetBytes(16); 

      CryptoStream cs = new CryptoStream(fsOut, alg.CreateEncryptor(), CryptoStreamMode.Write); 
      int bufferLen = 4096; 
      byte[] buffer = new byte[bufferLen]; 
      int bytesRead; 

      // The last pass writes zero bytes after the read reaches the end of the file, which adds
      // nothing before Close pads the final block.
      do { 
				//
				// read from the input file
				//
				bytesRead = fsIn.Read(buffer, 0, bufferLen); 

				//
				// encrypt bytes
				//
				cs.Write(buffer, 0, bytesRead);
      } while( bytesRead != 0 ); 

      cs.Close();
      fsIn.Close();
    } //

    /// <summary>
    /// With a wrong key or IV the padding check on Close usually throws instead of returning bytes.
    /// </summary>
    public static byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV) { 
      MemoryStream ms = new MemoryStream(); 
      Rijndael alg = Rijndael.Create(); 

      alg.Key = Key; 
      alg.IV = IV; 

      CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write); 
      cs.Write(cipherData, 0, cipherData.Length); 
      cs.Close(); 

      byte[] decryptedData = ms.ToArray(); 

      return decryptedData; 
    } //

    /// <summary>
    /// Throws FormatException when cipherText is not valid Base64, before any decryption.
    /// </summary>
    public static string Decrypt(string cipherText, string Password) { 
      byte[] cipherBytes = Convert.FromBase64String(cipherText); 

      byte[] salt = { 
							0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d}; 

      PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, salt); 
      byte[] decryptedData = Decrypt(cipherBytes, pdb.GetBytes(32), pdb.GetBytes(16)); 

      return System.Text.Encoding.Unicode.GetString(decryptedData); 
    } //

    public static byte[] Decrypt(byte[] cipherData, string Password) { 
      byte[] salt = { 
							0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d}; 

      PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, salt); 

      return Decrypt(cipherData, pdb.GetBytes(32), pdb.GetBytes(16)); 
    } //

    /// <summary>
    /// Decrypts files in the same 4096-byte chunks as the file Encrypt; closing the CryptoStream
    /// also closes fsOut.
    /// </summary>
    public static void Decrypt(string fileIn, string fileOut, string Password) { 
      FileStream fsIn = new FileStream(fileIn, FileMode.Open, FileAccess.Read); 
      FileStream fsOut = new FileStream(fileOut, FileMode.Create, FileAccess.Write); 

      byte[] salt = { 
							0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d}; 
								 
      PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, salt); 

      Rijndael alg = Rijndael.Create(); 

      alg.Key = pdb.GetBytes(32); 
      alg.IV = pdb.GetBytes(16); 

      CryptoStream cs = new CryptoStream(fsOut, alg.CreateDecryptor(), CryptoStreamMode.Write); 
      byte[] buffer = new byte[4096]; 
      int read;

			do { 
				//
				// read from the input file
				//
				read = fsIn.Read(buffer, 0, buffer.Length); 

				//
				// decrypt bytes
				//
				cs.Write(buffer, 0, read);
			} while( read != 0 ); 
      cs.Close();
      fsIn.Close();
    } //
  } //
}
