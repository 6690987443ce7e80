/*
 * Abstract base classes that ApiCommand accepts as receivers: the generic one takes any API type.
 */
namespace UtilityLibrary.Api
{
    public abstract class ApiReceiver<T>
    {
        public abstract string InvokeCmd(T api, object obj);
    }

    public abstract class ApiReceiver
    {
        public abstract string InvokeCmd(CmdApi api, object obj);
    }
}
