/*
 * Turns identification-provider XML configuration into HTML form fragments for a login page. Each
 * public method finds the `step` element whose index matches the requested step. It then renders
 * every matching child element through its private overload and joins the pieces in document
 * order. Input fields emit small scripts that set page variables such as userName or password, and
 * then clear addCodeID. Add-code fields set addCodeID again and ask the registered additional-code
 * provider for a new code index. Missing attributes, or an add-code type with no registered
 * provider, throw rather than being skipped.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;

namespace VALRELIO.Services.Identification.Server.Manager
{
    public class IDServerXmlConfigToHtml
    {
        /// <summary>
        /// Looks under InputXmlNode for the step's inputs/input elements and returns their
        /// concatenated markup, or an empty string when no step matches.
        /// </summary>
        public static string GetTextBoxByInputXmlNode(XmlNode InputXmlNode, string inputStepIndex)
        {
            StringBuilder InnerXML = new StringBuilder();
            // number() makes the match numeric, so "01" finds index="1"; a non-numeric step index
            // becomes NaN, matches nothing and yields an empty string.
            XmlNode StepNode = InputXmlNode.SelectSingleNode("step[@index=number(" + _xpathLiteral(inputStepIndex) + ")]");
            if (StepNode != null && StepNode.NodeType == XmlNodeType.Element)
            {
                XmlNodeList Inputs = StepNode.SelectNodes("inputs/input");
                foreach (XmlNode node in Inputs)
                {
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        InnerXML.Append(GetTextBoxByInputXmlNode(node));
                    }
                }
            }
            return InnerXML.ToString();
        }

        /// <summary>
        /// Each attribute used below must be present, because a missing one makes the indexer
        /// return null and the following .Value throws NullReferenceException.
        /// </summary>
        private static string GetTextBoxByInputXmlNode(XmlNode node)
        {
            string readOnly = string.Empty;
            string scriptstrInitUserName = string.Empty;
            string strHTML = string.Empty;

            // Convert.ToBoolean accepts "true" or "false" in any letter case; any other text
            // throws FormatException.
            if (Convert.ToBoolean(node.Attributes["readonly"].Value))
            {
                readOnly = "readonly='readonly'";
            }
            // These type comparisons are case-sensitive: "Text" and "Password" are capitalized
            // here while "checkbox" is lowercase, and any other type gets no script.
            if (node.Attributes["type"].Value == "Text")
            {
                scriptstrInitUserName = string.Format("<script type='text/javascript' language='javascript'> userName='{0}';</script>", node.Attributes["id"].Value);
            }
            else if (node.Attributes["type"].Value == "Password")
            {
                scriptstrInitUserName = string.Format("<script>  password='{0}';</script>", node.Attributes["id"].Value);
            }
            if (node.Attributes["type"].Value == "checkbox")
            {
                scriptstrInitUserName = string.Format("<script>  savelogincode='{0}';</script>", node.Attributes["id"].Value);
                // Checkbox layout puts the label after the box, pads the left column with
                // non-breaking spaces and omits the input_sty1 class.
                strHTML = string.Format(@"<li><span class=""left_txt_blk"">&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;</span><span class=""right_inp_blk""><input type=""{0}"" id=""{1}"" name=""{1}""  maxlength=""{2}"" title=""{3}"" value=""{4}"" {5} onblur=""CheckMinLength(this,{7})"" />&nbsp;&nbsp;{6}</span></li>{8}",
                                         node.Attributes["type"].Value, node.Attributes["id"].Value, node.Attributes["maxLength"].Value, Res.Str[node.Attributes["hint"].Value],
                                         node.Attributes["value"].Value, readOnly, Res.Str[node.Attributes["label"].Value], node.Attributes["minLength"].Value, scriptstrInitUserName);
            }
            else {
            strHTML = string.Format(@"<li><span class=""left_txt_blk"">{6}</span><span class=""right_inp_blk""><input type=""{0}"" id=""{1}"" name=""{1}"" class='input_sty1' maxlength=""{2}"" title=""{3}"" value=""{4}"" {5} onblur=""CheckMinLength(this,{7})"" /></span></li>{8}",
                                         node.Attributes["type"].Value, node.Attributes["id"].Value, 
                                         node.Attributes["maxLength"].Value, Res.Str[node.Attributes["hint"].Value],
                                         node.Attributes["value"].Value, readOnly, Res.Str[node.Attributes["label"].Value], node.Attributes["minLength"].Value, scriptstrInitUserName);
            }

            // Every input fragment ends by clearing addCodeID, so the page keeps a non-empty value
            // only if an add-code fragment runs after it.
            strHTML += @"<script>addCodeID="""";</script>";
            return strHTML;
        }

        public static string GetAddCodeByAddCodeXmlNode(XmlNode AddCodeXmlNode, string addCodeStepIndex)
        {
            StringBuilder InnerXML = new StringBuilder();
            XmlNode StepNode = AddCodeXmlNode.SelectSingleNode("step[@index=" + _xpathLiteral(addCodeStepIndex) + "]");
            if (StepNode != null && StepNode.NodeType == XmlNodeType.Element)
            {
                XmlNodeList addCodeNodes = StepNode.SelectNodes("addCodeInput");
                foreach (XmlNode node in addCodeNodes)
                {
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        InnerXML.Append(GetAddCodeByAddCodeXmlNode(node));
                    }
                }
            }
            return InnerXML.ToString();
        }

        /// <summary>
        /// Looks up the provider by the node's addCodeType before branching. An unregistered type
        /// therefore throws KeyNotFoundException, while a registered type other than image or sms
        /// returns an empty string.
        /// </summary>
        private static string GetAddCodeByAddCodeXmlNode(XmlNode node)
        {
            //需要从认证服务器请求验证码
            //1.获得认证服务器的验证码类型
            //2.加载认证服务器的验证码类型的验证码种类
            if (!ServerManager.ServerStarted) { ServerManager.Startup(); }
            string AddCodeType = node.Attributes["addCodeType"].Value;
            string strHTML = string.Empty;
            Provider.IAdditionalCodeProvider addcodeProvider = ServerManager.Providers.AdditionalCodeProviderList[AddCodeType];
            if (AddCodeType == "image")
            {
                // GenerateAdditionalCode runs on every render, and its CodeIndex goes both into
                // the hidden codeIndex field and into the image URL. This lets the posted answer
                // be matched to the code that was shown.
                strHTML = string.Format(@"<script>addCodeID='{0}';addCodeType='image';</script><li><span class=""left_txt_blk"">{1}</span><span class=""right_inp_blk""><input type='{2}' id='{0}' name='{0}' title='{3}' class='input_sty2' /><input type='hidden' id='codeIndex' name='codeIndex' value='{5}' /><img id='codeImg' src='httpRequest.ashx?cmd=8&addCodeType=image&codeIndex={5}' class='t_img' /> <a href='javascript:reloadAddCode(""codeImg"")' class=""autoup ie"">{4}</a></span></li>",
                   node.Attributes["id"].Value, Res.Str[node.Attributes["label"].Value], node.Attributes["type"].Value, Res.Str[node.Attributes["hint"].Value], Res.Str[node.Attributes["reloadLabel"].Value], addcodeProvider.GenerateAdditionalCode(null, null).CodeIndex);
            }
            else if (AddCodeType == "sms")
            {
                // The sms variant has no image, but it keeps the hidden codeIndex from a freshly
                // generated code.
                strHTML = string.Format(@"<script>addCodeID='{0}';addCodeType='sms';</script><li><span class=""left_txt_blk"">{1}</span><span class=""right_inp_blk""><input type='{2}' id='{0}' name='{0}' title='{3}' class='input_sty1'/><input type='hidden' id='codeIndex' name='codeIndex' value='{5}' /><a href='javascript:reloadAddCode(""codeImg"")' class=""autoup"">{4}</a></span></li>",
                                      node.Attributes["id"].Value, Res.Str[node.Attributes["label"].Value], node.Attributes["type"].Value, Res.Str[node.Attributes["hint"].Value], Res.Str[node.Attributes["reloadLabel"].Value], addcodeProvider.GenerateAdditionalCode(null, null).CodeIndex);
            }
            return strHTML;
        }

        /// <summary>
        /// Quotes a value as an XPath literal. abc gives 'abc' and it's gives "it's". a'b"c
        /// contains both quote kinds, so it becomes concat('a',"'",'b"c'). A null value throws.
        /// </summary>
        private static string _xpathLiteral(string value)
        {
            if (value.IndexOf('\'') < 0) return "'" + value + "'";
            if (value.IndexOf('"') < 0) return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

    }
}
