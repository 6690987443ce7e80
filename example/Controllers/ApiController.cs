using System.Web.Mvc;
using UtilityLibrary.Api;

namespace Example.Controllers
{
    /// <summary>
    /// /api: the action is chosen by cmd, and every call must carry pn and a token t that the
    /// passport server accepts.
    /// </summary>
    [Api(JsonpEnabled = true)]
    public class ApiController : Controller
    {
        /// <summary>
        /// cmd=whoami: the user that ApiAttribute read from the token.
        /// </summary>
        [Cmd("whoami"), ActionName("Index")]
        public ActionResult WhoAmI()
        {
            var identity = (TokenIdentity)User.Identity;
            var code = ReturnCode.Success;
            code.data = new { user_id = identity.Userid, user_loginid = identity.Name };
            return Content(code.ToString(), "application/json");
        }

        /// <summary>
        /// cmd=Hello: ApiCommand creates the receiver of that name and returns its answer.
        /// </summary>
        [Cmd("Hello"), ActionName("Index")]
        public ActionResult Command(CmdApi api)
        {
            return Content(new ApiCommand(api, "Example", "Example.Receivers.{0}").InvokeCmd(User.Identity), "application/json");
        }
    }
}
