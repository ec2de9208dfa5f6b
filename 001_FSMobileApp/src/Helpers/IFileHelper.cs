/*
 * Platform helpers that check whether an app is present, read the database file, close the app,
 * write logs and report errors.
 */
using System;

namespace FSMobileApp.Helpers
{
    public interface IFileHelper
    {
        bool IsAppAvailable(string packageName);
        string ReadDatabaseFile();
        
        void CloseApp();
        void WriteLogs(string log);
        
        void Error(Exception e);
    }
}
