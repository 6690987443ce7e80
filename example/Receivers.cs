using UtilityLibrary.Api;

namespace Example.Receivers
{
    /// <summary>
    /// cmd=Hello: greets the user whose TokenIdentity the action hands on.
    /// </summary>
    public class Hello : ApiReceiver
    {
        public override string InvokeCmd(CmdApi api, object obj)
        {
            return ReturnCode.Success.ToString("Hello, " + ((TokenIdentity)obj).Name);
        }
    }
}
