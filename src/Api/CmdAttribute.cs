/*
 * MVC action selector that accepts an action when the request's cmd matches one of its
 * pipe-separated names, ignoring case. The cmd is read from the request parameters first, then
 * from a "cmd" field in the body.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.Mvc;

namespace UtilityLibrary.Api
{
    public class CmdAttribute : ActionMethodSelectorAttribute
    {
        private readonly string[] _cmds;

        public CmdAttribute(string cmd)
        {
            // For example, "Login|Logout|" gives the entries "login" and "logout".
            _cmds = cmd.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < _cmds.Length; i++)
            {
                _cmds[i] = _cmds[i].ToLower();
            }
        }

        public override bool IsValidForRequest(ControllerContext controllerContext, MethodInfo methodInfo)
        {
            string cmd = controllerContext.HttpContext.Request.Params["cmd"];
            if (!string.IsNullOrEmpty(cmd) && _cmds.Contains(cmd.ToLower()))
                return true;

            StreamReader reader = new StreamReader(controllerContext.HttpContext.Request.InputStream);
            string body = reader.ReadToEnd();
            // Rewinds the body so that later readers, such as model binding, can read it again.
            controllerContext.HttpContext.Request.InputStream.Position = 0;
            // Matches only the first "cmd":"..." pair written with no spaces around the colon.
            var regx = new Regex("\"cmd\":\"(.*?)\"");
            var result = regx.Match(body);
            if (result.Success && _cmds.Contains(result.Result("$1").ToLower())) 
                return true;
            return false;
        }
    }
}
