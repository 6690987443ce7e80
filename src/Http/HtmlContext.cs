/*
 * Wraps a page's HTML, and optionally its URL, and extracts text from it with case-insensitive
 * regular expressions. The static helpers return either whole matches or one numbered group, and
 * the instance methods apply them to Html. ValueByName and ValueById build attribute patterns that
 * read a form field's value whatever its quoting, and the parameter methods gather several such
 * values into dictionaries. From cuts out a named form as an HtmlFormContext, and GetRows splits
 * the page into matches and re-runs the pattern on each one to build table-like rows.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Web;

namespace UtilityLibrary.Http
{
    /// <summary>
    /// 历史记录上下文数据
    /// </summary>
    public class HtmlContext
    {
        #region 常量

        /// <summary>
        /// Marker swapped in for every $ in the input before a group is extracted and swapped back
        /// afterwards, so the returned text shows the page's $ characters; input that already
        /// contains this marker comes back with $ in its place.
        /// </summary>
        private const string c_TempString = "~!@#$%^&*()_+_)(*&^%$#@!~";
        /// <summary>
        /// Field pattern for name=... followed by value=...; the {0} slot takes the name as-is, so
        /// regex metacharacters in it act as pattern syntax. Group 2 is the whole value with its
        /// quotes, and groups 3, 4 and 5 are the double-quoted, single-quoted and unquoted inner
        /// value.
        /// </summary>
        private const string c_DefaultNameRegex = "[nN][aA][mM][eE]=(\"{0}\"|'{0}'|{0})\\s+.*?[vV][aA][lL][uU][eE]=(\"(.*?)\"|'(.*?)'|(.*?))[\\s>/]+";
        /// <summary>
        /// Same field match with value before name: group 1 is the quoted or bare value, groups 2
        /// to 4 its inner text, and group 5 the name.
        /// </summary>
        private const string c_DefaultNameRegex2 = "[vV][aA][lL][uU][eE]=(\"(.*?)\"|'(.*?)'|(.*?))\\s.*?[nN][aA][mM][eE]=(\"{0}\"|'{0}'|{0}).*?>";

        /// <summary>
        /// Id counterparts of the two name patterns, with the same group numbering.
        /// </summary>
        private const string c_DefaultIdRegex = "[iI][dD]=(\"{0}\"|'{0}'|{0})\\s+.*?[vV][aA][lL][uU][eE]=(\"(.*?)\"|'(.*?)'|(.*?))[\\s>/]+";
        private const string c_DefaultIdRegex2 = "[vV][aA][lL][uU][eE]=(\"(.*?)\"|'(.*?)'|(.*?))\\s.*?[iI][dD]=(\"{0}\"|'{0}'|{0}).*?>";

        /// <summary>
        /// Form patterns for a double-quoted, bare and single-quoted name; group 1 is the whole
        /// form, and the lazy body stops at the first &lt;/form&gt; after the opening tag.
        /// </summary>
        private const string c_FromRegex1 = "(<form[^>]*?[nN][aA][mM][eE]=\"{0}\"[^>]*?>[\\s\\S]*?</form>)";
        private const string c_FromRegex2 = "(<form[^>]*?[nN][aA][mM][eE]={0}[^>]*?>[\\s\\S]*?</form>)";
        private const string c_FromRegex3 = "(<form[^>]*?[nN][aA][mM][eE]='{0}'[^>]*?>[\\s\\S]*?</form>)";

        #endregion

        #region 私有变量

        private string m_html;
        private Uri m_url;

        #endregion

        #region 静态方法

        /// <summary>
        /// 最佳正则匹配
        /// </summary>
        /// <param name="strRegex">正则式</param>
        /// <param name="html">内容</param>
        /// <returns>匹配到的第一个值</returns>
        public static string MatchRegexValue(string strRegex, string html)
        {
            string result = string.Empty;
            // Returns the whole first match, not a group, and an empty string when nothing
            // matches; the pattern is compiled anew on every call.
            Regex r = new Regex(strRegex, RegexOptions.IgnoreCase);
            Match m = r.Match(html);
            if (m.Success) result = m.Value;
            return result;
        }

        /// <summary>
        /// 全部正则匹配
        /// </summary>
        /// <param name="strRegex">正则表达式</param>
        /// <param name="html">内容</param>
        /// <returns>匹配的值</returns>
        public static string[] MatchRegexValues(string strRegex, string html)
        {
            Regex r = new Regex(strRegex, RegexOptions.IgnoreCase);
            MatchCollection ms = r.Matches(html);
            // One entry per match in document order, and an empty array when nothing matches.
            string[] result = new string[ms.Count];
            for (int i = 0; i < ms.Count; i++)
            {
                result[i] = ms[i].Value;
            }
            return result;
        }

        /// <summary>
        /// 最佳正则替换
        /// </summary>
        /// <param name="strRegex">正则式</param>
        /// <param name="html">内容</param>
        /// <param name="index">匹配替换分组</param>
        /// <returns>匹配的值</returns>
        public static string MatchRegexResult(string strRegex, string html, int index)
        {
            string result = string.Empty;
            Regex r = new Regex(strRegex, RegexOptions.IgnoreCase);
            Match m = r.Match(html.Replace("$", c_TempString));
            // When the group number is not defined in the pattern, Result leaves the text "$n"
            // literally, which the next line turns into an empty string; for index 2 on a pattern
            // with one group, "$2" comes back and becomes "".
            if (m.Success) result = m.Result("$" + index.ToString("D", CultureInfo.CurrentCulture));
            if (result == "$" + index.ToString("D", CultureInfo.CurrentCulture)) result = string.Empty;
            return result.Replace(c_TempString, "$");
        }

        /// <summary>
        /// 最佳正则替换
        /// </summary>
        /// <param name="strRegex">正则式</param>
        /// <param name="html">内容</param>
        /// <returns>匹配的值</returns>
        public static string MatchRegexResult(string strRegex, string html)
        {
            return MatchRegexResult(strRegex, html, 1);
        }

        /// <summary>
        /// 全部正则替换
        /// </summary>
        /// <param name="strRegex">正则式</param>
        /// <param name="html">内容</param>
        /// <param name="index">匹配替换分组</param>
        /// <returns>匹配的值</returns>
        public static string[] MatchRegexResults(string strRegex, string html, int index)
        {
            Regex r = new Regex(strRegex, RegexOptions.IgnoreCase);
            MatchCollection ms = r.Matches(html.Replace("$", c_TempString));
            string[] result = new string[ms.Count];
            // Each match is handled like MatchRegexResult: the group is extracted, a literal "$n"
            // for an undefined group becomes empty, and the marker is turned back into $.
            for (int i = 0; i < ms.Count; i++)
            {
                result[i] = ms[i].Result("$" + index.ToString("D", CultureInfo.CurrentCulture));
                if (result[i] == "$" + index.ToString("D", CultureInfo.CurrentCulture)) result[i] = string.Empty;
                result[i] = result[i].Replace(c_TempString, "$");
            }
            return result;
        }

        /// <summary>
        /// 全部正则替换
        /// </summary>
        /// <param name="strRegex">正则式</param>
        /// <param name="html">内容</param>
        /// <returns>匹配的值</returns>
        public static string[] MatchRegexResults(string strRegex, string html)
        {
            return MatchRegexResults(strRegex, html, 1);
        }


        #endregion

        #region 构造方法

        /// <summary>
        /// 内容
        /// </summary>
        public string Html
        {
            // The group-extracting methods call Replace on Html first, so a null Html raises
            // NullReferenceException there; Value, Values and Success pass it to Regex, which
            // throws ArgumentNullException.
            get { return m_html; }
            set { m_html = value; }
        }

        /// <summary>
        /// Url
        /// </summary>
        public Uri Url
        {
            get { return m_url; }
            set { m_url = value; }
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        public HtmlContext() { }
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="html"></param>
        public HtmlContext(string html)
        {
            this.Html = html;
        }
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="html"></param>
        /// <param name="url"></param>
        public HtmlContext(string html, Uri url)
        {
            this.Html = html;
            this.Url = url;
        }
        /// <summary>
        /// Html
        /// </summary>
        public override string ToString()
        {
            return Html;
        }
        #endregion

        #region 公共方法

        /// <summary>
        /// 单次匹配替换
        /// </summary>
        /// <param name="strRegex">正则表达式</param>
        /// <param name="index">匹配替换分组</param>
        /// <returns>匹配的值</returns>
        public string Match(string strRegex, int index)
        {
            return MatchRegexResult(strRegex, Html, index);
        }
        /// <summary>
        /// 单次匹配替换
        /// </summary>
        /// <param name="strRegex">正则表达式</param>
        /// <returns>匹配的值</returns>
        public string Match(string strRegex)
        {
            return MatchRegexResult(strRegex, Html);
        }
        /// <summary>
        /// 全文匹配替换
        /// </summary>
        /// <param name="strRegex">正则式</param>
        /// <param name="index">匹配替换分组</param>
        /// <returns>匹配的值</returns>
        public string[] Matchs(string strRegex, int index)
        {
            return MatchRegexResults(strRegex, Html, index);
        }
        /// <summary>
        /// Match
        /// </summary>
        /// <param name="strRegex"></param>
        /// <returns></returns>
        public string[] Matchs(string strRegex)
        {
            return MatchRegexResults(strRegex, Html);
        }
        /// <summary>
        /// 匹配
        /// </summary>
        /// <param name="strRegex">正则表达式</param>
        /// <returns>匹配的值</returns>
        public string Value(string strRegex)
        {
            return MatchRegexValue(strRegex, Html);
        }
        /// <summary>
        /// 匹配
        /// </summary>
        /// <param name="strRegex">正则表达式</param>
        /// <returns>匹配的值</returns>
        public string[] Values(string strRegex)
        {
            return MatchRegexValues(strRegex, Html);
        }
        /// <summary>
        /// 通过指定名称求元素的值
        /// </summary>
        /// <param name="name">名称</param>
        /// <returns>指定名称元素的值</returns>
        public string ValueByName(string name)
        {
            string result = string.Empty;
            // Starts with group 2, the value with its quotes. If that is non-empty, it tries
            // groups 3 to 5 and keeps the first non-empty inner text: for <input name="user"
            // value="abc">, group 2 is "abc" with quotes and group 3 gives abc. If all three are
            // empty, as for value="", the result is empty.
            int index = 2;
            result = MatchRegexResult(string.Format(CultureInfo.CurrentCulture, c_DefaultNameRegex, name), Html, index);
            if (!string.IsNullOrEmpty(result)) for (int i = index + 1; i < index + 4; i++) { result = MatchRegexResult(string.Format(CultureInfo.CurrentCulture, c_DefaultNameRegex, name), Html, i); if (!string.IsNullOrEmpty(result)) break; }
            else
            {
                // No name-first match, so the value-first pattern is tried with group 1 and then
                // its inner groups 2 to 4 in the same way; when neither pattern matches, the
                // result is empty.
                index = 1;
                if (string.IsNullOrEmpty(result)) { result = MatchRegexResult(string.Format(CultureInfo.CurrentCulture, c_DefaultNameRegex2, name), Html, index); if (!string.IsNullOrEmpty(result)) for (int i = index + 1; i < index + 4; i++) { result = MatchRegexResult(string.Format(CultureInfo.CurrentCulture, c_DefaultNameRegex2, name), Html, i); if (!string.IsNullOrEmpty(result)) break; } }
            }
            return result;
        }
        /// <summary>
        /// 通过指定Id求元素的值
        /// </summary>
        /// <param name="id">Id</param>
        /// <returns>指定名称元素的值</returns>
        public string ValueById(string id)
        {
            string result = string.Empty;
            // Same two-step search as ValueByName, using the id patterns.
            int index = 2;
            result = MatchRegexResult(string.Format(CultureInfo.CurrentCulture, c_DefaultIdRegex, id), Html, index);
            if (!string.IsNullOrEmpty(result)) for (int i = index + 1; i < index + 4; i++) { result = MatchRegexResult(string.Format(CultureInfo.CurrentCulture, c_DefaultIdRegex, id), Html, i); if (!string.IsNullOrEmpty(result)) break; }
            else
            {
                index = 1;
                if (string.IsNullOrEmpty(result)) { result = MatchRegexResult(string.Format(CultureInfo.CurrentCulture, c_DefaultIdRegex2, id), Html, index); if (!string.IsNullOrEmpty(result)) for (int i = index + 1; i < index + 4; i++) { result = MatchRegexResult(string.Format(CultureInfo.CurrentCulture, c_DefaultIdRegex2, id), Html, i); if (!string.IsNullOrEmpty(result)) break; } }
            }
            return result;
        }

        /// <summary>
        /// 通过表单名称返回表单元素
        /// </summary>
        /// <param name="formName">表单名称</param>
        /// <returns>表单实体</returns>
        public HtmlFormContext From(string formName)
        {
            // Tries the double-quoted, bare and single-quoted name forms in turn and returns the
            // first form found, carrying this page's Url; returns null when no form with that name
            // is found.
            string result = string.Empty;
            result = Match(string.Format(CultureInfo.CurrentCulture, c_FromRegex1, formName));
            if (!string.IsNullOrEmpty(result)) return new HtmlFormContext(result, Url);
            result = Match(string.Format(CultureInfo.CurrentCulture, c_FromRegex2, formName));
            if (!string.IsNullOrEmpty(result)) return new HtmlFormContext(result, Url);
            result = Match(string.Format(CultureInfo.CurrentCulture, c_FromRegex3, formName));
            if (!string.IsNullOrEmpty(result)) return new HtmlFormContext(result, Url);
            return null;
        }

        /// <summary>
        /// 通过指定名称求值
        /// </summary>
        /// <param name="vars">名称</param>
        /// <returns>值</returns>
        public Dictionary<string, string> GetParamatersByName(params string[] vars)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            // Each name is looked up separately; a repeated name makes Dictionary.Add throw
            // ArgumentException, and a field that is not found maps to an empty string.
            foreach (string name in vars) { result.Add(name, ValueByName(name)); }
            return result;
        }

        /// <summary>
        /// GetParamatersByName
        /// </summary>
        /// <param name="encoding"></param>
        /// <param name="vars"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetParamatersByName(Encoding encoding, params string[] vars)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            // Same as the plain overload, but each value is URL-encoded with the given encoding
            // before it is stored.
            foreach (string name in vars) { result.Add(name, HttpUtility.UrlEncode(ValueByName(name), encoding)); }
            return result;
        }

        /// <summary>
        /// 通过指定Id求值
        /// </summary>
        /// <param name="vars">Id</param>
        /// <returns>值</returns>
        public Dictionary<string, string> GetParamatersById(params string[] vars)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            // Ids are resolved one by one with ValueById; repeated ids throw on Add, as in the
            // name overload.
            foreach (string name in vars) { result.Add(name, ValueById(name)); }
            return result;
        }

        /// <summary>
        /// GetParamatersById
        /// </summary>
        /// <param name="encoding"></param>
        /// <param name="vars"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetParamatersById(Encoding encoding, params string[] vars)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            // Values are URL-encoded with the given encoding, as in the name overload.
            foreach (string name in vars) { result.Add(name, HttpUtility.UrlEncode(ValueById(name), encoding)); }
            return result;
        }

        /// <summary>
        /// 匹配成功
        /// </summary>
        /// <param name="strRegex">正则式</param>
        /// <returns>给定正则匹配是否成功</returns>
        public bool Success(string strRegex)
        {
            // Unlike the extract helpers, this tests Html as-is, without swapping $ for the
            // marker.
            Regex r = new Regex(strRegex, RegexOptions.IgnoreCase);
            Match m = r.Match(Html);
            return m.Success;
        }
        /// <summary>
        /// 行数据
        /// </summary>
        /// <param name="strRegex">正则表达式</param>
        /// <param name="indexs">替换分组</param>
        /// <returns>行数据</returns>
        public string[] GetRow(string strRegex, params int[] indexs)
        {
            // Every index is taken from the first match of the pattern in Html, so the array holds
            // one row's groups in the order of indexs; an index with no such group gives an empty
            // string.
            string[] result = new string[indexs.Length];
            for (int i = 0; i < indexs.Length; i++)
            {
                result[i] = Match(strRegex, indexs[i]);
            }
            return result;
        }
        /// <summary>
        /// 列数据
        /// </summary>
        /// <param name="strRegex">正则表达式</param>
        /// <param name="indexs">替换分组</param>
        /// <returns>列数据</returns>
        public string[][] GetRows(string strRegex, params int[] indexs)
        {
            // Each whole match becomes its own HtmlContext, and the same pattern is run again on
            // that text, so each row's groups come from its own match. For
            // <td>(.*?)</td><td>(.*?)</td> with indexs 1 and 2, each matched pair of cells gives a
            // two-item row.
            string[] rows = Values(strRegex);
            string[][] result = new string[rows.Length][];
            for (int i = 0; i < rows.Length; i++)
            {
                HtmlContext context = new HtmlContext(rows[i]);
                result[i] = context.GetRow(strRegex, indexs);
            }
            return result;
        }

        #endregion
    }
}
