/*
 * Splits a path at the last '/' for the segment and at the last '.' of that segment for the
 * suffix. A null or empty path gives back null, null or "" as each method states, never an
 * exception.
 */
using System;

namespace VALRELIO.Workflow.Common
{
    /// <summary>
    /// 全路径字符串工具，如组织全ID ".../dept.D/user.S"：段以 '/' 分隔，段的后缀在最后一个 '.' 之后
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// 最后一段
        /// </summary>
        public static string GetFileName(string path, char separator)
        {
            // A null path returns null and an empty path returns "".
            if (string.IsNullOrEmpty(path)) return path;
            // With no separator, LastIndexOf is -1 and the whole string is returned. A trailing
            // separator, as in "a/b/", gives "".
            return path.Substring(path.LastIndexOf(separator) + 1);
        }

        /// <summary>
        /// 最后一段，不含后缀
        /// </summary>
        public static string GetFileNameOnly(string path)
        {
            string name = GetFileName(path, '/');
            if (string.IsNullOrEmpty(name)) return name;
            // "12.S" gives "12"; a segment with no '.' is returned whole.
            int a = name.LastIndexOf('.');
            if (a < 0) return name;
            return name.Substring(0, a);
        }

        /// <summary>
        /// 上一级路径，没有上一级时为 ""
        /// </summary>
        public static string GetFileDir(string path)
        {
            string dir = GetFileDir2(path);
            // Turns GetFileDir2's null into "" for callers that need a non-null string.
            if (dir == null) return "";
            return dir;
        }

        /// <summary>
        /// 上一级路径，没有上一级时为空
        /// </summary>
        public static string GetFileDir2(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            int a = path.LastIndexOf('/');
            // A '/' at index 0 counts as no parent. "/1.O" gives null, "/1.O/5.D" gives "/1.O",
            // and "1.O" gives null.
            if (a <= 0) return null;
            return path.Substring(0, a);
        }

        /// <summary>
        /// 最后一段的后缀，如 "D"
        /// </summary>
        public static string GetFileSuffix(string path)
        {
            return GetFileSuffix2(path);
        }

        /// <summary>
        /// 最后一段的后缀，没有后缀时为空
        /// </summary>
        public static string GetFileSuffix2(string path)
        {
            string name = GetFileName(path, '/');
            // A dot in an earlier segment is ignored: "/x.y/z" gives "". "/1.O/5.DR" gives "DR",
            // and "a.b.c" gives "c".
            if (string.IsNullOrEmpty(name)) return "";
            int a = name.LastIndexOf('.');
            if (a < 0) return "";
            return name.Substring(a + 1);
        }
    }
}
