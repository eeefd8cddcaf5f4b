/*
 * Callback that takes one line of progress text, such as Console.WriteLine.
 */
namespace Melbelor.ZAF.Base.Service
{
    public delegate void DebugLogFunction (string strMessage);
}
