using System;
using System.Security.Cryptography;
using System.Text;
using System.Security.Principal;

public class Za4ita
{
    /// <summary>
    /// This is absolute value. In p the inputs are char differences, so the negation cannot
    /// overflow.
    /// </summary>
    public int dd(int value)
    {
        if (value >= 0) return value;
        return -value;
    }
    
    public const int a1 = 10;
    public const int a11 = 2;
    public const int a111 = 5;
  public bool p(string s)
  {

        
        if (string.IsNullOrEmpty(s))
        {
            return false;
        }
        int n = 24;

        // A key is two dash-separated parts of exactly 10 and 5 characters. Anything else fails
        // before any character is compared.
        string[] parts = s.Split(new char[] { '-' });
      if (parts.Length != 2)
      {
          return false;
      }
      if (parts[0].Length != 10)
        {
            return false;
        }
        if (parts[1].Length != 5)
        {
            return false;
        }
        int A = 97;
        char[] wk = parts[0].ToCharArray();

        char[] uk = parts[1].ToCharArray();

        // % binds tighter than -, so each check is uk[i] == A + |difference of two wk characters|
        // % 24. Each character of the second part must therefore lie between A and A + 23.
        if (uk[0] - dd(wk[4] - wk[0]) % n != A)
        {
            return false;
        }

        if (uk[1] - dd(wk[9] - wk[6]) % n != A)
        {
            return false;
        }

        if (uk[2] - dd(wk[2] - wk[1]) % n != A)
        {
            return false;
        }

        if (uk[3] - dd(wk[8] - wk[3]) % n != A)
        {
            return false;
        }

        if (uk[4] - dd(wk[5] - wk[7]) % n != A)
        {
            return false;
        }

        return true;
  }
  public string komp()
  {
      // Any change to the user name, cProfile.p, the machine name or this format string changes
      // the hash.
      string k = string.Format("+{0}+{1}+{2}", WindowsIdentity.GetCurrent().Name, cProfile.p,Environment.MachineName );

        using (MD5 md5Hash = MD5.Create())
      {
          return GetMd5Hash(md5Hash, k);
      }
  }
  static string GetMd5Hash(MD5 md5Hash, string input)
  {

      // Convert the input string to a byte array and compute the hash.
      byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

      // Create a new Stringbuilder to collect the bytes
      // and create a string.
      StringBuilder sBuilder = new StringBuilder();

      // Loop through each byte of the hashed data 
      // and format each one as a hexadecimal string.
      for (int i = 0; i < data.Length; i++)
      {
          // Each byte becomes two lowercase hex digits, so the 16-byte MD5 gives 32 characters.
          sBuilder.Append(data[i].ToString("x2"));
      }

      // Return the hexadecimal string.
      return sBuilder.ToString();
  }
}
