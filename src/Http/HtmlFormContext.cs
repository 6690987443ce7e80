/*
 * Pulls the name, submit method, target address and input fields of an HTML form out of raw markup
 * with regular expressions. The markup is held in Html, and every property rescans it on each read
 * by trying a fixed list of patterns in turn. Nothing is cached, so setting Html changes all later
 * results. Name, Method and Action go through HtmlContext.MatchRegexResult and take the first
 * pattern that yields a non-empty string. Params runs all the input patterns and merges their
 * results, and Action also uses RefererUrl to turn a relative address into an absolute one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace UtilityLibrary.Http {
    /// <summary>
    /// 解析Html表单内容的工具类。
    /// </summary>
    public class HtmlFormContext {
        /// <summary>
        /// Each form attribute has three patterns: double-quoted, then unquoted, then
        /// single-quoted. Letters are matched with classes such as [nN] rather than a RegexOptions
        /// flag. The unquoted forms capture up to the next whitespace, so an unquoted value that
        /// runs straight into the closing &gt; gives no match.
        /// </summary>
        private const string c_FormNameRegex1 = "<form[^>]*?[nN][aA][mM][eE]=\"(.*?)\"[^>]*?>";
        private const string c_FormNameRegex2 = "<form[^>]*?[nN][aA][mM][eE]=(.*?)\\s[^>]*?>";
        private const string c_FormNameRegex3 = "<form[^>]*?[nN][aA][mM][eE]='(.*?)'[^>]*?>";
        private const string c_FormMethodRegex1 = "<form[^>]*?[mM][eE][tT][hH][oO][dD]=\"(.*?)\"[^>]*?>";
        private const string c_FormMethodRegex2 = "<form[^>]*?[mM][eE][tT][hH][oO][dD]=(.*?)\\s[^>]*?>";
        private const string c_FormMethodRegex3 = "<form[^>]*?[mM][eE][tT][hH][oO][dD]='(.*?)'[^>]*?>";
        private const string c_FormActionRegex1 = "<form[^>]*?[aA][cC][tT][iI][oO][nN]=\"(.*?)\"[^>]*?>";
        private const string c_FormActionRegex2 = "<form[^>]*?[aA][cC][tT][iI][oO][nN]=(.*?)\\s[^>]*?>";
        private const string c_FormActionRegex3 = "<form[^>]*?[aA][cC][tT][iI][oO][nN]='(.*?)'[^>]*?>";
        /// <summary>
        /// Eighteen input patterns cover both attribute orders (name before value for 1 to 9, value
        /// before name for 10 to 18), each with three quoting styles for both attributes. Unquoted
        /// captures exclude &gt;, both quote characters and ^. An input without a value attribute
        /// matches none of these patterns and never appears in Params.
        /// </summary>
        private const string c_FormInputRegex1 = "<input[^>]*?[nN][aA][mM][eE]=\"([^>]*?)\"[^>]*?[vV][aA][lL][uU][eE]=\"([^>]*?)\"[^>]*?>";
        private const string c_FormInputRegex2 = "<input[^>]*?[nN][aA][mM][eE]=\"([^>]*?)\"[^>]*?[vV][aA][lL][uU][eE]='([^>]*?)'[^>]*?>";
        private const string c_FormInputRegex3 = "<input[^>]*?[nN][aA][mM][eE]=\"([^>]*?)\"[^>]*?[vV][aA][lL][uU][eE]=([^>^'^\"]*?)\\s[^>]*?>";
        private const string c_FormInputRegex4 = "<input[^>]*?[nN][aA][mM][eE]='([^>]*?)'[^>]*?[vV][aA][lL][uU][eE]=\"([^>]*?)\"[^>]*?>";
        private const string c_FormInputRegex5 = "<input[^>]*?[nN][aA][mM][eE]='([^>]*?)'[^>]*?[vV][aA][lL][uU][eE]='([^>]*?)'[^>]*?>";
        private const string c_FormInputRegex6 = "<input[^>]*?[nN][aA][mM][eE]='([^>]*?)'[^>]*?[vV][aA][lL][uU][eE]=([^>^'^\"]*?)\\s[^>]*?>";
        private const string c_FormInputRegex7 = "<input[^>]*?[nN][aA][mM][eE]=([^>^'^\"]*?)\\s[^>]*?[vV][aA][lL][uU][eE]=\"([^>]*?)\"[^>]*?>";
        private const string c_FormInputRegex8 = "<input[^>]*?[nN][aA][mM][eE]=([^>^'^\"]*?)\\s[^>]*?[vV][aA][lL][uU][eE]='([^>]*?)'[^>]*?>";
        private const string c_FormInputRegex9 = "<input[^>]*?[nN][aA][mM][eE]=([^>^'^\"]*?)\\s[^>]*?[vV][aA][lL][uU][eE]=([^>^'^\"]*?)\\s[^>]*?>";
        private const string c_FormInputRegex10 = "<input[^>]*?[vV][aA][lL][uU][eE]=\"([^>]*?)\"[^>]*?[nN][aA][mM][eE]=\"([^>]*?)\"[^>]*?>";
        private const string c_FormInputRegex11 = "<input[^>]*?[vV][aA][lL][uU][eE]=\"([^>]*?)\"[^>]*?[nN][aA][mM][eE]='([^>]*?)'[^>]*?>";
        private const string c_FormInputRegex12 = "<input[^>]*?[vV][aA][lL][uU][eE]=\"([^>]*?)\"[^>]*?[nN][aA][mM][eE]=([^>^'^\"]*?)\\s[^>]*?>";
        private const string c_FormInputRegex13 = "<input[^>]*?[vV][aA][lL][uU][eE]='([^>]*?)'[^>]*?[nN][aA][mM][eE]=\"([^>]*?)\"[^>]*?>";
        private const string c_FormInputRegex14 = "<input[^>]*?[vV][aA][lL][uU][eE]='([^>]*?)'[^>]*?[nN][aA][mM][eE]='([^>]*?)'[^>]*?>";
        private const string c_FormInputRegex15 = "<input[^>]*?[vV][aA][lL][uU][eE]='([^>]*?)'[^>]*?[nN][aA][mM][eE]=([^>^'^\"]*?)\\s[^>]*?>";
        private const string c_FormInputRegex16 = "<input[^>]*?[vV][aA][lL][uU][eE]=([^>^'^\"]*?)\\s[^>]*?[nN][aA][mM][eE]=\"([^>]*?)\"[^>]*?>";
        private const string c_FormInputRegex17 = "<input[^>]*?[vV][aA][lL][uU][eE]=([^>^'^\"]*?)\\s[^>]*?[nN][aA][mM][eE]='([^>]*?)'[^>]*?>";
        private const string c_FormInputRegex18 = "<input[^>]*?[vV][aA][lL][uU][eE]=([^>^'^\"]*?)\\s[^>]*?[nN][aA][mM][eE]=([^>^'^\"]*?)\\s[^>]*?>";
        /// <summary>
        /// Source markup that is scanned afresh by every read of Name, Method, Action and Params.
        /// </summary>
        private string m_Html;
        /// <summary>
        /// Only Action reads this field, and when it is null, relative addresses are returned
        /// unchanged.
        /// </summary>
        private Uri m_RefererUrl;

        /// <summary>
        /// 获取或设置Html内容使之包含form标签。
        /// </summary>
        public string Html {
            get {
                return m_Html;
            }
            set {
                m_Html = value;
            }
        }

        /// <summary>
        /// 获取或设置构造表单的请求服务器的页面地址。
        /// </summary>
        /// <remarks>
        /// 此属性在Action服务器缺少部分指向服务器的Url地址时使用，将添加Referer地址的域名信息。
        /// </remarks>
        public Uri RefererUrl {
            get {
                return m_RefererUrl;
            }
            set {
                m_RefererUrl = value;
            }
        }

        /// <summary>
        /// 构造HtmlForm上下文对象。
        /// </summary>
        /// <param name="html">Html内容使之包含form标签。</param>
        public HtmlFormContext(string html) {
            // RefererUrl stays null with this overload, so Action leaves relative addresses as
            // they are.
            Html = html;
        }

        /// <summary>
        /// 构造HtmlForm上下文对象。
        /// </summary>
        /// <param name="html">Html内容使之包含form标签。</param>
        /// <param name="referer">构造表单的请求服务器的页面地址。</param>
        public HtmlFormContext(string html, Uri referer) {
            Html = html;
            RefererUrl = referer;
        }

        /// <summary>
        /// 获取Html表单里首先匹配到的表单名称。
        /// </summary>
        public string Name {
            get {
                string _result = string.Empty;
                // Patterns are tried as double-quoted, then unquoted, then single-quoted, and the
                // first non-empty capture wins. When none matches, whatever the last attempt
                // returned is passed back.
                _result = HtmlContext.MatchRegexResult(c_FormNameRegex1, Html);
                if (!string.IsNullOrEmpty(_result))
                    return _result;

                _result = HtmlContext.MatchRegexResult(c_FormNameRegex2, Html);
                if (!string.IsNullOrEmpty(_result))
                    return _result;

                _result = HtmlContext.MatchRegexResult(c_FormNameRegex3, Html);
                if (!string.IsNullOrEmpty(_result))
                    return _result;

                return _result;
            }
        }

        /// <summary>
        /// 获取Html表单里首先匹配到的表单提交方式。
        /// </summary>
        /// <remarks>
        /// 如个没有匹配到，将返回默认的GET方式。
        /// </remarks>
        public string Method {
            get {
                string _result = "GET";
                // A matched method is returned exactly as written in the markup, so "post" stays
                // lower case.
                _result = HtmlContext.MatchRegexResult(c_FormMethodRegex1, Html);
                if (!string.IsNullOrEmpty(_result))
                    return _result;

                _result = HtmlContext.MatchRegexResult(c_FormMethodRegex2, Html);
                if (!string.IsNullOrEmpty(_result))
                    return _result;

                _result = HtmlContext.MatchRegexResult(c_FormMethodRegex3, Html);
                if (!string.IsNullOrEmpty(_result))
                    return _result;

                // This line is reached only when all three patterns gave nothing, so it yields
                // "GET".
                return string.IsNullOrEmpty(_result) ? "GET" : _result.ToUpper(CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// 获取Html表单里首先匹配到的表单的URL地址。
        /// </summary>
        /// <remarks>
        /// 此方法根据RefererUrl属性重绘Url，使之包含域名信息。
        /// </remarks>
        public string Action {
            get {
                string _result = string.Empty;
                // Patterns are tried in the same order as for Name, but the fallback uses chained
                // ifs instead of early returns, so the resolution step below runs on whichever
                // result was found.
                _result = HtmlContext.MatchRegexResult(c_FormActionRegex1, Html);
                if (string.IsNullOrEmpty(_result))
                    _result = HtmlContext.MatchRegexResult(c_FormActionRegex2, Html);

                if (string.IsNullOrEmpty(_result))
                    _result = HtmlContext.MatchRegexResult(c_FormActionRegex3, Html);

                // Values that begin with "http" in any case, which includes "https", count as
                // absolute and are kept. All other values are resolved against RefererUrl when it
                // is set.
                if (!_result.StartsWith("http", StringComparison.OrdinalIgnoreCase) && RefererUrl != null) {
                    if (_result.StartsWith("/", StringComparison.OrdinalIgnoreCase)) {
                        _result = RefererUrl.Scheme + "://" + RefererUrl.Authority + _result;
                    } else {
                        string _url = "";
                        // Collects the directory of the referring page: every segment but the
                        // last, or all when the path ends in "/", e.g. "/", "x/" for "/x/y" or "/x/".
                        int _folders = RefererUrl.Segments.Length - (RefererUrl.AbsolutePath.EndsWith("/", StringComparison.Ordinal) ? 0 : 1);
                        for (int i = 0; i < _folders; i++) {
                            _url += RefererUrl.Segments[i];
                        }
                        // Example: referer path /app/page.aspx has the segments "/", "app/" and
                        // "page.aspx". Two of them are kept, so action submit.aspx becomes
                        // /app/submit.aspx before the scheme and authority are prefixed. The
                        // referer's query string is never carried over.
                        _url = _url + _result;
                        _result = RefererUrl.Scheme + "://" + RefererUrl.Authority + _url;
                    } // end if
                } // end if

                return _result;
            }
        }

        /// <summary>
        /// 获取Html表单里全部输入框的列表集合。
        /// </summary>
        public Dictionary<string, string> Params {
            get {
                // A new dictionary is built on each read, so changes made to a returned dictionary
                // are not kept. Keys use the default case-sensitive comparer. The first pattern to
                // produce a given name wins, and later inputs with the same name are dropped.
                Dictionary<string, string> _result = new Dictionary<string, string>();
                // Patterns 1 to 9 put the name in group 1 and the value in group 2.
                foreach (Match _match in new Regex(c_FormInputRegex1).Matches(Html)) {
                    if (!_result.ContainsKey(_match.Result("$1")))
                        _result.Add(_match.Result("$1"), _match.Result("$2"));
                }
                foreach (Match _match in new Regex(c_FormInputRegex2).Matches(Html)) {
                    if (!_result.ContainsKey(_match.Result("$1")))
                        _result.Add(_match.Result("$1"), _match.Result("$2"));
                }
                foreach (Match _match in new Regex(c_FormInputRegex3).Matches(Html)) {
                    if (!_result.ContainsKey(_match.Result("$1")))
                        _result.Add(_match.Result("$1"), _match.Result("$2"));
                }
                foreach (Match _match in new Regex(c_FormInputRegex4).Matches(Html)) {
                    if (!_result.ContainsKey(_match.Result("$1")))
                        _result.Add(_match.Result("$1"), _match.Result("$2"));
                }
                foreach (Match _match in new Regex(c_FormInputRegex5).Matches(Html)) {
                    if (!_result.ContainsKey(_match.Result("$1")))
                        _result.Add(_match.Result("$1"), _match.Result("$2"));
                }
                foreach (Match _match in new Regex(c_FormInputRegex6).Matches(Html)) {
                    if (!_result.ContainsKey(_match.Result("$1")))
                        _result.Add(_match.Result("$1"), _match.Result("$2"));
                }
                foreach (Match _match in new Regex(c_FormInputRegex7).Matches(Html)) {
                    if (!_result.ContainsKey(_match.Result("$1")))
                        _result.Add(_match.Result("$1"), _match.Result("$2"));
                }
                foreach (Match _match in new Regex(c_FormInputRegex8).Matches(Html)) {
                    if (!_result.ContainsKey(_match.Result("$1")))
                        _result.Add(_match.Result("$1"), _match.Result("$2"));
                }
                foreach (Match _match in new Regex(c_FormInputRegex9).Matches(Html)) {
                    if (!_result.ContainsKey(_match.Result("$1")))
                        _result.Add(_match.Result("$1"), _match.Result("$2"));
                }
                // Patterns 10 to 18 list the value first, so the key comes from group 2 and the
                // value from group 1. Example: <input value='x' name="q"> fails every name-first
                // pattern and is added here by pattern 13 as q → x.
                foreach (Match _match in new Regex(c_FormInputRegex10).Matches(Html)) {
                    if (!_result.ContainsKey(_match.Result("$2")))
                        _result.Add(_match.Result("$2"), _match.Result("$1"));
                }
                foreach (Match _match in new Regex(c_FormInputRegex11).Matches(Html)) {
                    if (!_result.ContainsKey(_match.Result("$2")))
                        _result.Add(_match.Result("$2"), _match.Result("$1"));
                }
                foreach (Match _match in new Regex(c_FormInputRegex12).Matches(Html)) {
                    if (!_result.ContainsKey(_match.Result("$2")))
                        _result.Add(_match.Result("$2"), _match.Result("$1"));
                }
                foreach (Match _match in new Regex(c_FormInputRegex13).Matches(Html)) {
                    if (!_result.ContainsKey(_match.Result("$2")))
                        _result.Add(_match.Result("$2"), _match.Result("$1"));
                }
                foreach (Match _match in new Regex(c_FormInputRegex14).Matches(Html)) {
                    if (!_result.ContainsKey(_match.Result("$2")))
                        _result.Add(_match.Result("$2"), _match.Result("$1"));
                }
                foreach (Match _match in new Regex(c_FormInputRegex15).Matches(Html)) {
                    if (!_result.ContainsKey(_match.Result("$2")))
                        _result.Add(_match.Result("$2"), _match.Result("$1"));
                }
                foreach (Match _match in new Regex(c_FormInputRegex16).Matches(Html)) {
                    if (!_result.ContainsKey(_match.Result("$2")))
                        _result.Add(_match.Result("$2"), _match.Result("$1"));
                }
                foreach (Match _match in new Regex(c_FormInputRegex17).Matches(Html)) {
                    if (!_result.ContainsKey(_match.Result("$2")))
                        _result.Add(_match.Result("$2"), _match.Result("$1"));
                }
                foreach (Match _match in new Regex(c_FormInputRegex18).Matches(Html)) {
                    if (!_result.ContainsKey(_match.Result("$2")))
                        _result.Add(_match.Result("$2"), _match.Result("$1"));
                }
                // The patterns run over the whole of Html without regard to form boundaries, so
                // inputs from every form in the markup land in this one dictionary.
                return _result;
            }
        }
    }
}
