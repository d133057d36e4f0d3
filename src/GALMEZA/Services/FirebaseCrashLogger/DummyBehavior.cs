/*
 * A crash logger that ignores every report, used where no platform logger exists.
 */
namespace GALMEZA.Services.FirebaseCrashLogger
{
    public class DummyBehavior : ICrashLogger
    {
        public void LogCrash(string msg){}

        public void LogCrash(string msg, string cause){}
    }
}
