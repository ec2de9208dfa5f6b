using System;

namespace FSMobileApp.Services.Logger
{
    /// <summary>
    /// Identifies where the log file will be stored.
    /// </summary>
    public enum LogMode
    {
        /// <summary>
        /// Each write log will be saved on a file / database table
        /// </summary>
        File,

        /// <summary>
        /// Incremental logs stored on server 
        /// </summary>
        Server,

        /// <summary>
        /// A console where each log text will be displayed on real time
        /// </summary>
        Console,
    }
}
