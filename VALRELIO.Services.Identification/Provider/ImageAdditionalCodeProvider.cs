/*
 * Makes four-character image captchas and checks the answers. Each code is kept in the
 * process-wide MemoryCache under a new "A-" plus GUID key, with a 10-minute sliding expiry. The
 * caller gets back that key and a Base64 PNG of the code. The image request reads the cached code
 * without removing it and draws it again, so the noise lines and vertical offsets change on each
 * request. Validation removes the entry before comparing, so each key can be checked only once.
 * Both the code generation and the drawing use one shared Random, and each use locks it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Caching;
using System.Web;
using System.Xml;
using VALRELIO.Services.Identification.User;

namespace VALRELIO.Services.Identification.Server.Provider
{
    /// <summary>
    /// 图片验证码：4 个字符画在 PNG 图片上；附加码按 codeIndex（A-…）存在 MemoryCache 中，验证一次后失效
    /// </summary>
    public class ImageAdditionalCodeProvider : IAdditionalCodeProvider
    {
        private const string _codeChars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        /// <summary>
        /// System.Random is not thread-safe, and this instance is static and shared across
        /// requests. For that reason every call to it runs inside lock (_random).
        /// </summary>
        private static readonly Random _random = new Random();

        public AddCodeObject GenerateAdditionalCode(IUserData user, string tag)
        {
            char[] code = new char[4];
            lock (_random)
            {
                for (int i = 0; i < code.Length; i++)
                {
                    code[i] = _codeChars[_random.Next(_codeChars.Length)];
                }
            }
            AddCodeObject addCode = new AddCodeObject();
            // The key is "A-" followed by the 32 hex digits of a GUID with the dashes removed.
            addCode.CodeIndex = "A-" + Guid.NewGuid().ToString().Replace("-", string.Empty);
            addCode.ImageBase64 = Convert.ToBase64String(_drawImage(new string(code)));

            CacheItemPolicy policy = new CacheItemPolicy();
            policy.SlidingExpiration = TimeSpan.FromMinutes(10);
            // The cache holds the plain code text. Any read within 10 minutes restarts the expiry,
            // and ten minutes without a read drops the entry.
            MemoryCache.Default.Add(addCode.CodeIndex, new string(code), policy);
            return addCode;
        }

        public void DropAdditionalCode(string codeIndex)
        {
            if (string.IsNullOrEmpty(codeIndex) == false)
            {
                MemoryCache.Default.Remove(codeIndex);
            }
        }

        public void ProcessGetAddCodeImageStream(HttpContext context)
        {
            string codeIndex = context.Request["codeIndex"];
            // A missing codeIndex, an expired entry or an already-validated entry all end in 404.
            // A successful Get also resets the sliding expiry.
            string code = string.IsNullOrEmpty(codeIndex) ? null : MemoryCache.Default.Get(codeIndex) as string;
            if (code == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            context.Response.ContentType = "image/png";
            // The code is drawn again here rather than reusing the image from
            // GenerateAdditionalCode, so the picture differs from the first one.
            context.Response.BinaryWrite(_drawImage(code));
        }

        public void ProcessXmlNodeAndGenerateAdditionalCode(XmlNode node, IUserData user, string step, string sessionID, int langID, string clientTag)
        {
            // The node is cast to XmlElement, so a node of any other type throws
            // InvalidCastException.
            AddCodeObject addCode = GenerateAdditionalCode(user, clientTag);
            ((XmlElement)node).SetAttribute("codeIndex", addCode.CodeIndex);
            ((XmlElement)node).SetAttribute("imageBase64", addCode.ImageBase64);
        }

        public bool ValidateAdditionalCode(XmlNode addCodeInfo)
        {
            string codeIndex = ((XmlElement)addCodeInfo).GetAttribute("codeIndex");
            // Remove deletes the entry and returns its value. A wrong answer therefore also uses
            // up the code, and the client needs a new codeIndex before it can try again.
            string code = string.IsNullOrEmpty(codeIndex) ? null : MemoryCache.Default.Remove(codeIndex) as string;
            // The comparison ignores case, so "ab3k" matches "AB3K". A missing value attribute
            // reads as "", which never equals a four-character code.
            return code != null && code.Equals(((XmlElement)addCodeInfo).GetAttribute("value"), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Draws on a 100x36 canvas: six random silver lines, then each character at x = 4 + i*23
        /// (4, 27, 50, 73) with a random y from 0 to 5.
        /// </summary>
        private static byte[] _drawImage(string code)
        {
            using (Bitmap image = new Bitmap(100, 36))
            using (Graphics g = Graphics.FromImage(image))
            using (Font font = new Font(FontFamily.GenericSansSerif, 18, FontStyle.Bold))
            using (MemoryStream stream = new MemoryStream())
            {
                g.Clear(Color.White);
                lock (_random)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        g.DrawLine(Pens.Silver, _random.Next(100), _random.Next(36), _random.Next(100), _random.Next(36));
                    }
                    for (int i = 0; i < code.Length; i++)
                    {
                        g.DrawString(code[i].ToString(), font, Brushes.DarkBlue, 4 + i * 23, _random.Next(6));
                    }
                }
                image.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}
