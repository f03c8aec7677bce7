/*
 * Produces a 32-character lowercase hexadecimal MD5 digest of the password's UTF-8 bytes, creating
 * and disposing an MD5 instance on each call so concurrent calls share no hash state.
 */
using System.Security.Cryptography;
using System.Text;

namespace VALRELIO.Services.Identification.Encode
{
    /// <summary>MD5 密码编码器：UTF-8 字节的 MD5，小写十六进制（与 T_ORG_USER.F_PWD_MD5 相同）</summary>
    public class MD5PasswordEncoder : IPasswordEncoder
    {
        public string Encode(string password)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(password)))
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
