/*
 * Holds one trigger entry and writes and reads arrays of them as hand-built JSON-like text with
 * short keys: txt stands for text, and hk and dlg appear as an unquoted 1 only when true.
 * SaveToString(all) picks either the full form or a compact one; the compact form drops url and
 * any txt equal to rt, and caps an array's length. LoadFromString reverses this by splitting on
 * separators rather than parsing JSON, so it only reads text shaped like the writer's output.
 */
using System;
using System.Collections.Generic;

namespace VALRELIO.Workflow.Tasks
{
    public class TriggerJsonObject
    {
        private String _id;
        private String _text;
        private String _rt;
        private String _rk;
        private bool _hk;
        private bool _dlg;
        private String _url;

        public string id
        {
            get { return _id; }
            set { _id = value; }
        }
        public string text
        {
            get { return _text; }
            set { _text = value; }
        }
        public string rt
        {
            get { return _rt; }
            set { _rt = value; }
        }
        public string rk
        {
            get { return _rk; }
            set { _rk = value; }
        }
        public bool hk
        {
            get { return _hk; }
            set { _hk = value; }
        }
        /// <summary>
        /// The getter returns "True" or "False", which the setter reads back correctly. The setter
        /// accepts "1" or "true" in any case; any other text gives false.
        /// </summary>
        public string hk2
        {
            get { return _hk.ToString(); }
            set { _hk = value.Equals("1") || value.Equals("true", StringComparison.OrdinalIgnoreCase); }
        }
        public bool dlg
        {
            get { return _dlg; }
            set { _dlg = value; }
        }

        public string dlg2
        {
            get { return _dlg.ToString(); }
            set { _dlg = value.Equals("1") || value.Equals("true", StringComparison.OrdinalIgnoreCase); }
        }

        public string url
        {
            get { return _url; }
            set { _url = value; }
        }

        /// <summary>
        /// Full form: id is always written, and other strings only when non-empty, in a fixed key
        /// order. Values are inserted without escaping.
        /// </summary>
        public String SaveToString1()
        {
            var r = String.Format("\"id\":\"{0}\"", id);
            if (!String.IsNullOrEmpty(text))
                r = String.Format("{0},\"txt\":\"{1}\"", r, text);
            if (!String.IsNullOrEmpty(rt))
                r = String.Format("{0},\"rt\":\"{1}\"", r, rt);
            if (!String.IsNullOrEmpty(rk))
                r = String.Format("{0},\"rk\":\"{1}\"", r, rk);
            if (hk) r = String.Format("{0},\"hk\":{1}", r, "1");
            if (dlg) r = String.Format("{0},\"dlg\":{1}", r, "1");
            if (!String.IsNullOrEmpty(url))
                r = String.Format("{0},\"url\":\"{1}\"", r, url);

            return String.Format("{{{0}}}", r);
        }

        /// <summary>
        /// Compact form: omits url, and omits txt when it equals rt.
        /// </summary>
        public String SaveToString2()
        {
            var r = String.Format("\"id\":\"{0}\"", id);
            if (!String.IsNullOrEmpty(text))
            {
                if (!text.Equals(rt))
                    r = String.Format("{0},\"txt\":\"{1}\"", r, text);
            }
            if (!String.IsNullOrEmpty(rt))
                r = String.Format("{0},\"rt\":\"{1}\"", r, rt);
            if (!String.IsNullOrEmpty(rk))
                r = String.Format("{0},\"rk\":\"{1}\"", r, rk);
            if (hk) r = String.Format("{0},\"hk\":{1}", r, "1");
            if (dlg) r = String.Format("{0},\"dlg\":{1}", r, "1");

            return String.Format("{{{0}}}", r);
        }
        public String SaveToString(bool all)
        {
            if (all)
                return SaveToString1();
            return SaveToString2();
        }

        /// <summary>
        /// Joins the objects with commas inside brackets. An empty array returns "" rather than
        /// "[]".
        /// </summary>
        public static String SaveToString(TriggerJsonObject[] objs,bool all)
        {
            var r="";
            for (var a = 0; a < objs.Length; a++)
            {
                if (String.IsNullOrEmpty(r))
                    r = objs[a].SaveToString(all);
                else
                {
                    if (all)
                        r = String.Format("{0},{1}", r, objs[a].SaveToString(all));
                    else
                    {
                        var joined = String.Format("{0},{1}", r, objs[a].SaveToString(all));
                        // In compact mode, stops before the first object that would push the
                        // joined text past 200 characters; the first object is always kept. For
                        // example, with objects of 90 characters each, two fit (181 characters)
                        // and the third would make 272.
                        if (joined.Length > 200)
                        {
                            break;
                        }
                        r = joined;
                    }
                }
            }
            if (String.IsNullOrEmpty(r))
                return r;
            return String.Format("[{0}]", r);
        }

        /// <summary>
        /// Strips the outer braces, splits on ',' and splits each pair at its first ':', so a url
        /// such as "x:y" survives but a comma inside a value does not. String values lose their
        /// first and last characters, which removes the quotes. Unknown keys are ignored.
        /// </summary>
        public static void LoadFromString2(TriggerJsonObject obj, String str)
        {
            var body = str.Substring(1, str.Length - 2);
            var items = body.Split(',');
            for (var a = 0; a < items.Length; a++)
            {
                var pair = items[a].Split(new[] { ':' }, 2);
                switch (pair[0])
                {
                    case "\"id\"":
                        obj.id = pair[1].Substring(1, pair[1].Length - 2);
                        break;
                    case "\"txt\"":
                        obj.text = pair[1].Substring(1, pair[1].Length - 2);
                        break;
                    case "\"rt\"":
                        obj.rt = pair[1].Substring(1, pair[1].Length - 2);
                        break;
                    case "\"rk\"":
                        obj.rk = pair[1].Substring(1, pair[1].Length - 2);
                        break;
                    case "\"hk\"":
                        obj.hk2=pair[1];
                        break;
                    case "\"dlg\"":
                        obj.dlg2 = pair[1];
                        break;
                    case "\"url\"":
                        obj.url = pair[1].Substring(1, pair[1].Length - 2);
                        break;
                }
            }
        }

        /// <summary>
        /// Strips the outer brackets, then turns each "}," into "};" and splits on ';', so every
        /// piece keeps its braces for LoadFromString2. A ';' inside a value also splits. The input
        /// needs at least two characters, or Substring throws.
        /// </summary>
        public static TriggerJsonObject[] LoadFromString(String str)
        {
            var body = str.Substring(1, str.Length - 2);
            body = body.Replace("},", "};");
            var items = body.Split(';');
            var list = new List<TriggerJsonObject>();
            for (var a = 0; a < items.Length; a++)
            {
                var obj = new TriggerJsonObject();
                LoadFromString2(obj, items[a]);
                list.Add(obj);
            }
            return list.ToArray();
        }
    }
}
