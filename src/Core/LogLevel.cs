/*
 * Four log severity levels, declared in order Info, Ok, Warn, Err.
 */
namespace Ncst.Core
{
    public enum LogLevel { Info, Ok, Warn, Err }
}
