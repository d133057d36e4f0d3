namespace GALMEZA.Services.FirebaseCrashLogger
{
    public interface ICrashLogger
    {
        void LogCrash(string msg);

        void LogCrash(string msg, string cause);
    }
}
