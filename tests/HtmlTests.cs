/*
 * Tests HtmlContext and HtmlFormContext, readers over raw HTML text, on one sample page whose tags
 * mix double, single and missing quotes and put attributes in either order. They check value
 * lookup by name and id, URL-encoding of values, extraction of pattern groups from rows,
 * case-insensitive matching, and form parsing with a relative action resolved against the page
 * URL.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UtilityLibrary.Http;
using Xunit;

namespace UtilityLibrary.Tests
{
    public class HtmlTests
    {
        /// <summary>
        /// Each input is quoted differently: a uses double quotes and a space in its value, b
        /// single quotes and a non-ASCII value, c no quotes and a space before &gt;.
        /// </summary>
        private const string Page =
            "<p>total $5</p>\n" +
            "<input type=\"text\" name=\"a\" value=\"x y\">\n" +
            "<input name='b' value='中' />\n" +
            "<input name=c value=3 >\n" +
            "<span id=\"s\" value='7'></span>\n" +
            "<form id=\"x\" name=\"login\" action=\"go.aspx\"><input name=\"u\" value=\"1\"></form>\n" +
            "<form name='search' method=\"post\"></form>\n" +
            "<tr><td>1</td><td>one</td></tr><tr><td>2</td><td>two</td></tr>";

        [Fact]
        public void HtmlContext_reads_values_by_name_and_id_in_any_order_and_quoting()
        {
            var html = new HtmlContext(Page);
            Assert.Equal("x y", html.ValueByName("a"));
            Assert.Equal("中", html.ValueByName("b"));
            Assert.Equal("3", html.ValueByName("c"));
            // The value is also found when it comes before the name.
            Assert.Equal("4", new HtmlContext("<input value=\"4\" name=\"d\">").ValueByName("d"));
            // A name that is not on the page gives an empty string, not null.
            Assert.Equal("", html.ValueByName("none"));
            Assert.Equal("7", html.ValueById("s"));
            Assert.Equal("8", new HtmlContext("<i value='8' id=t>").ValueById("t"));

            // Values are URL-encoded with the given encoding: the space becomes + and 中 its three
            // UTF-8 bytes in lowercase hex.
            Dictionary<string, string> encoded = html.GetParamatersByName(Encoding.UTF8, "a", "b");
            Assert.Equal("x+y", encoded["a"]);
            Assert.Equal("%e4%b8%ad", encoded["b"]);
        }

        [Fact]
        public void HtmlContext_reads_rows_and_matches()
        {
            var html = new HtmlContext(Page);
            const string row = "<tr><td>(\\d)</td><td>(\\w+)</td></tr>";
            // GetRow returns the chosen groups of the first match only, and GetRows returns them
            // for every match.
            Assert.Equal(new[] { "1", "one" }, html.GetRow(row, 1, 2));
            Assert.Equal(new[] { new[] { "1", "one" }, new[] { "2", "two" } }, html.GetRows(row, 1, 2));
            Assert.Equal("$5", html.Match("total (\\S+)<"));
            // A group index that the pattern lacks gives an empty string.
            Assert.Equal("", html.Match("total (\\S+)<", 2));
            // Success matches regardless of case, so TOTAL finds total.
            Assert.True(html.Success("TOTAL"));
            Assert.False(html.Success("missing"));
        }

        [Fact]
        public void HtmlContext_From_returns_the_named_form_with_the_page_url()
        {
            var html = new HtmlContext(Page, new Uri("http://h/a/b.aspx"));
            HtmlFormContext login = html.From("login");
            Assert.Equal("login", login.Name);
            // The relative action go.aspx resolves against the page's folder /a/.
            Assert.Equal("http://h/a/go.aspx", login.Action);
            Assert.Equal("1", login.Params["u"]);
            // Method keeps the page's case, here "post"; without a method attribute it is "GET".
            Assert.Equal("post", html.From("search").Method);
            // An absent form name gives null rather than an exception.
            Assert.Null(html.From("nope"));
        }

        [Fact]
        public void HtmlFormContext_reads_name_method_and_action()
        {
            var form = new HtmlFormContext("<form name=f method=post action='/r.aspx'>", new Uri("http://h/a/b.aspx"));
            Assert.Equal("f", form.Name);
            Assert.Equal("post", form.Method);
            // A rooted action replaces the whole page path.
            Assert.Equal("http://h/r.aspx", form.Action);
            Assert.Equal("GET", new HtmlFormContext("<form name=\"f\">").Method);
            // An absolute action is kept unchanged.
            Assert.Equal("http://o/x", new HtmlFormContext("<form action=\"http://o/x\">", new Uri("http://h/a/b.aspx")).Action);
            // Without a page URL, a relative action stays as written.
            Assert.Equal("c.aspx", new HtmlFormContext("<form action=\"c.aspx\">").Action);
        }

        [Theory]
        [InlineData("http://h/a/b.aspx", "http://h/a/c.aspx")]
        [InlineData("http://h/b.aspx", "http://h/c.aspx")]
        [InlineData("http://h/", "http://h/c.aspx")]
        [InlineData("http://h/a/", "http://h/a/c.aspx")]
        public void HtmlFormContext_relative_action_keeps_the_page_folder(string page, string action)
        {
            // A page URL ending in / is itself the folder; otherwise its last segment is dropped
            // before c.aspx is added.
            Assert.Equal(action, new HtmlFormContext("<form action=\"c.aspx\">", new Uri(page)).Action);
        }

        [Fact]
        public void HtmlFormContext_reads_inputs_in_every_order_and_quoting()
        {
            var form = new HtmlFormContext(
                "<form><input name=\"a\" value=\"1\"><input type=hidden name='b' value=\"2\">" +
                "<input name=c value='3' ><input name=d value=4 ><input value='5' name=\"e\">" +
                "<input value=6 name='f'><input value=\"7\" name=g ><input name=\"a\" value=\"dup\"></form>");
            var expected = new Dictionary<string, string> { { "a", "1" }, { "b", "2" }, { "c", "3" }, { "d", "4" }, { "e", "5" }, { "f", "6" }, { "g", "7" } };
            // The second input named a is dropped: the first value, 1, is kept, not dup.
            Assert.Equal(expected, form.Params);
        }

        [Fact]
        public void HtmlFormContextException_message_has_the_fixed_prefix()
        {
            // The message is a fixed prefix followed directly by the given text.
            Assert.Equal("构造的表单无法提交。no action", new HtmlFormContextException("no action").Message);
        }
    }
}
